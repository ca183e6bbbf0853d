using CommonData.Data;

namespace Robotic.Optical
{
    /// <summary>
    /// Interface Camera board driver
    /// This is just a placeolder to illustrate how to use a board driver by a driver "module". 
    /// </summary>
    public interface ICameraBoardDriver
    {
        /// <summary>
        /// Is sensor detected ?
        /// </summary>
        bool IsCameraPresent { get; set; }

        /// <summary>
        /// Parent module reference  setter 
        /// </summary>
        public Func<bool> IsParentModuleSimulated { get; set; }

        /// <summary>
        /// Interface of Camera Driver using a board command -> wrapper for several methods in one  
        /// </summary>
        /// <param name="moduleName"> Parent's module name </param>
        /// <param name="cameraAction">Camera action</param>
        bool ExecuteBoardCommand_Camera(string moduleName, Func<bool> cameraAction);

        /// <summary>
        /// Create a Raw image from a buffer and tilt information stored inside this buffer
        /// </summary>
        /// <param name="buffer">Contains the tilt information and the copy of the last image taken</param>
        /// <param name="width">width of the image in pixels</param>
        /// <param name="height">height of the image in pixels</param>
        /// <param name="offset">Define the position of the image inside the buffer variable. It depends of the the tilt information and image name</param>
        /// <param name="captureDuration">Used to log the time taken before the image is available </param>
        RawImage<byte> GetImage(byte[] buffer, int width, int height, int offset, int captureDuration);

        /// <summary>
        /// Name of the last image captured
        /// </summary>
        public string ImageName { get; set; }

        /// <summary>
        /// Set the ROI in the register with Rectangle
        /// </summary>
        void SetROIParameters(int roi_x, int roi_y, int roi_width, int roi_height);
    }
}
