using CommonData.Data;
using static Robotic.Optical.Wrappers.CynoveType;
using System.Runtime.InteropServices;

namespace Robotic.Optical.Wrappers
{
    /// <summary>
    /// Camera driver calls. Each returns a bool success flag instead of throwing, so callers must
    /// check every result.
    /// </summary>
    public interface IFeaturesWrapper
    {

        /// <summary>
        /// Init camera and number of cameras detected
        /// </summary>
        /// <param name="numberOfCamsDetected">Number of cameras detected</param>
        /// <returns></returns>
        bool InitCamera(out int numberOfCamsDetected);

        /// <summary>
        /// Select camera
        /// </summary>
        /// <param name="numberOfSelectedCamera"> Camera index (from 0 to number of cameras connected)</param>
        /// <returns></returns>
        bool SelectCamera(int numberOfSelectedCamera);

        /// <summary>
        /// Destroy camera driver
        /// </summary>
        /// <returns></returns>
        bool Destroy();

        /// <summary>
        /// Destroy camera display window
        /// </summary>
        bool DestroyDisplayWindow();

        /// <summary>
        /// Monitor how the driver receive new Image from camera
        /// </summary>
        /// <returns>true if new Image has been received, false otherwise</returns>
        bool IsNewImageAvailable();

        /// <summary>
        /// Start continous acquisiotn for display driver -> change that cause lots of problem;
        /// </summary>
        bool StartVideoStream();

        /// <summary>
        /// Stop continuous acquisiotn for display driver -> change that cause lots of problem;
        /// </summary>
        bool StopVideoStream();

        /// <summary>
        /// Save BMP image on hard drive
        /// </summary>
        /// <param name="filename">name of the destination file (full path required)</param>
        bool SaveImageToFile(string filename, ref long buffer_length);

        /// <summary>
        /// Create Image display window
        /// </summary>
        /// <param name="pStructCamera"></param>
        /// <returns></returns>
        bool InitDisplayWindow(ref SelectedCameraStruct pStructCamera);

        /// <summary>
        /// Set required Resolution from a list retrieved from camera
        /// </summary>
        /// <param name="res">Index of the resolution choosed from list</param>
        bool SetResolution(int res);

        /// <summary>
        /// Get witdh and height from give resolution index
        /// </summary>
        /// <param name="nResolution">index of the resolution to read</param>
        /// <param name="nWidth">width corresponding to nResolution </param>
        /// <param name="nHeight">height corresponding to nResolution</param>
        bool GetResolution(int nResolution, ref int nWidth, ref int nHeight);

        /// <summary>
        /// Retrieve nember of video resolution supported by sensor
        /// </summary>
        /// <param name="nbSupportedRes">nb of resolution supported</param>
        /// <returns></returns>
        bool VideoGetNumberOfSupportedResolution(out int nbSupportedRes);
        /// <summary>
        /// Get new image, if an image is available if Event onNewImage is not specified
        /// </summary>
        /// <returns></returns>
        bool GetNewImage(byte[] pData, ref long pSize);

        /// <summary>
        /// Note : This is the camera level function, as described in the camera pdf :
        /// For mode_Trigger_Repeat : In this sensor mode  (mode 4) after the user issues
        /// 	a command to take an image and the new image is acquired and has
        /// 	Transferred out, yielding a data_acquired condition, the camera
        /// 	Shall then expose a new image that will be timed to be read  out
        /// 	Immediately after the last pixel has been read out of the  prior
        ///     image of the sensor.
        /// </summary>
        /// <param name="Mode"></param>
        bool SetSensorMode(int Mode);

        /// <summary>
        /// Same as function above
        /// </summary>
        bool GetSensorMode(ref int Mode, bool trace = true);

        /// <summary>
        /// Trigger next image
        /// </summary>
        bool TriggerImage();

        /// <summary>
        /// 
        /// Store current image in PC memory.
        /// Must be called just after a new image has been received.
        /// </summary>
        bool StoreImage();

        /// <summary>
        /// Save TIFF file
        /// </summary>
        /// <param name="filename">File name</param>
        /// <param name="buffer"> Buffer of image</param>
        /// <param name="buffer_length"> Buffer of image</param>
        bool SaveImageToTIFF(string filename, byte[] buffer, ref long buffer_length, bool normalized);

        /// <summary>
        /// Set miror and rotation setting to camera (LensFlip is always disable as destruction of opti board)
        /// </summary>
        /// <param name="rotationAngle">object rotation</param>
        /// <param name="horizontalMiror">enable horizontal miror</param>
        /// <param name="verticalMiror">enable vertical miror</param>
        bool SetMirrorAndRotation(int rotationAngle, bool horizontalMiror, bool verticalMiror);
    }

}
