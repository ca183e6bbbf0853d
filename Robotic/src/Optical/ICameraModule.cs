using CommonData.Data;
using System.Diagnostics;

namespace Robotic.Optical
{
    /// <summary>
    /// Interface of the camera module.
    /// </summary>
    /// <remarks>This module drives two cameras (led A and led B)<br/>
    /// It also drives three leds modules, one for each camera (LedB and LedG) and one for the camera LedA<br/>
    /// Please try avoiding the use of board commands to written clear methods usable in simulation mode.</remarks>
    public interface ICameraModule
    { 
        /// <summary>
        /// Board driver for camera driver
        /// </summary>
        ICameraBoardDriver CameraBoardDriver { get; }

        /// <summary>
        /// Is Camera detected by the robot driver ? 
        /// </summary>
        bool IsCameraConnected { get; set; }

        /// <summary>
        /// Function to set sbystem into simulation mode
        /// </summary>
        public Func<bool> IsParentModuleSimulated { get; set; }

        /// <summary>
        /// Event Raised when image is received from camera driver 
        /// </summary>
        event Action<RawImage<byte>> ImageCaptured;

        /// <summary>
        /// Event Raised if camera versions read from DLL do not match those stored in parameters file.
        /// </summary>
        event Action CameraInfoVersionLoaded;

        /// <summary>
        /// Parameter changed
        /// </summary>
        public event ParameterChangeHandler ParameterChanged;

        /// <summary>
        /// Module Initialization method ( to call initialization of driver and check connection, ...)
        /// </summary>
        void Initialize();

        /// <summary>
        /// Module destruction method ( to call  destruction of driver module and make all release)
        /// </summary>
        void Destroy();

        /// <summary>
        /// Trigger a capture on the camera
        /// </summary>
        void TriggerCapture();

        /// <summary>
        /// Read current camera parameters
        /// </summary>
        /// <returns>Current parameters read from camera</returns>
        ParametersSet GetCameraParameters();

        /// <summary>
        /// Send a set of new parameters to camera
        /// </summary>
        /// <param name="param"> New set of desired parameters values</param>
        void StoreCameraParameters(ParametersSet param);

        /// <summary>
        /// Set exposure function
        /// </summary>
        /// <param name="exposure"> Exposure time </param>
        void SetExposureTime(double exposure);

        /// <summary>
        /// Set gain function
        /// </summary>
        /// <param name="value">Gain desired (value between 0 and 256, by default set to 0)</param>
        void SetGain(int? value=null);

        /// <summary>
        /// End process image
        /// </summary>
        void EndProcessCamera();

        /// <summary>
        /// Start process image
        /// </summary>
        public void StartProcessCamera();

        /// <summary>
        /// Set Camera in trigger Mode
        /// </summary>
        void SetCameraInTriggerMode();
        
        /// <summary>
        /// Get the detected camera device
        /// </summary>
        /// <returns>
        /// Information on the selected camera
        /// </returns>
        Wrappers.CynoveType.SelectedCameraStruct GetCameraDevice();

        /// <summary>
        /// Reloads camera settings from the parameters file.
        /// </summary>
        void LoadParameters();

        /// <summary>
        /// The caller passes in its own stopwatch, so the time from trigger to image can be
        /// measured across this call.
        /// </summary>
        RawImage<byte> WaitForImage(Stopwatch captureDuration);

        /// <summary>
        /// Parameter set prepared for the next send to the camera.
        /// </summary>
        ParametersSet ParametersSetToSend { get; }

        (CameraVersions ExpectedVersions, CameraVersions CurrentVersions) GetCameraVersions();

        (double MinExposure, double MaxExposure) GetRangeExposure();

        /// <summary>
        /// Reads the sensor registers and checks the mirror and rotation setting. False means the
        /// images may not have the expected orientation.
        /// </summary>
        bool IsSensorDirectionRegistryOk();

        /// <summary>
        /// Writes the stored register values back to the camera.
        /// </summary>
        void SetCameraRegisters();
    }
}
