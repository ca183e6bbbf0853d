/*
 * Turns a raw camera buffer into a cropped image, using a region of interest stored earlier by
 * SetROIParameters. GetImage copies width × height × 2 bytes from the given offset and crops them
 * to that region. Camera commands are run directly as delegates.
 */
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Drawing.Text;
using CommonData.Data;
using Microsoft.Win32.SafeHandles;
using Robotic.ImageHelpers;
using Utility;

namespace Robotic.Optical
{
    /// <summary>
    /// Defines the <see cref="CameraBoardDriver" />.
    /// </summary>
    public class CameraBoardDriver : ICameraBoardDriver
    {
        /// <summary>
        /// Defines the _imageName.
        /// </summary>
        private string _imageName = string.Empty;

        /// <summary>
        /// Region of interest used by GetImage, both for cropping and for sizing the blank image.
        /// All four stay 0 until SetROIParameters is called.
        /// </summary>
        private int _roi_X;
        private int _roi_Y;
        private int _roi_W;
        private int _roi_H;

        /// <summary>
        /// Defines a value indicating whether for SMU board.
        /// </summary>
        public Func<bool> IsParentModuleSimulated { get; set; } = () => false;

        /// <summary>
        /// Gets or sets a value indicating whether IsCameraPresent.
        /// </summary>
        public bool IsCameraPresent { get; set; }

        /// <summary>
        /// Gets or sets the ImageName.
        /// </summary>
        public string ImageName
        {
            get { return _imageName; }
            set { _imageName = value; }
        }

        public RawImage<byte> GetImage(byte[] buffer, int width, int height, int offset, int captureDuration)
        {
            // Only when both sizes are zero: a zero-filled buffer at two bytes per pixel is
            // returned instead. For example, a 100×50 region gives 10000 bytes.
            if (height == 0 && width == 0)
            {
                Trace.TraceInformation("CameraBoardDriver - Warning: width and height are set to 0. Basic black image is returned");
                return new RawImage<byte>(new byte[_roi_W * _roi_H * 2], _roi_W, _roi_H);
            }

            // Two bytes per pixel. Buffer.BlockCopy throws if the source holds fewer than offset +
            // width × height × 2 bytes.
            var tmp = new byte[width * height * 2];

            Buffer.BlockCopy(buffer, offset, tmp, 0, tmp.Length);

            RawImage<byte> image = ByteArrayConverters.CropImage(tmp, width, height, _roi_X, _roi_Y, _roi_W, _roi_H);

            image.TimeCreationImage = DateTime.Now;
            image.CaptureDuration = captureDuration;
            return image;
        }

        /// <summary>
        /// Runs the action synchronously on the caller's thread and returns its result. moduleName
        /// is not used.
        /// </summary>
        public bool ExecuteBoardCommand_Camera(string moduleName, Func<bool> cameraAction)
        {
            return cameraAction();
        }

        public void SetROIParameters(int roi_x, int roi_y, int roi_width, int roi_height)
        {
            _roi_X = roi_x;
            _roi_Y = roi_y;
            _roi_W = roi_width;
            _roi_H = roi_height;
        }
    }

}
