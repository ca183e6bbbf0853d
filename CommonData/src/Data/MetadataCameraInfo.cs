using System;

namespace CommonData.Data
{
    /// <summary>
    /// Class to retrieve the camera info
    /// </summary>
    public class MetadataCameraInfo
    {
        /// <summary>
        /// Camera information
        /// </summary>
        public string CameraInformations { get; set; }

        /// <summary>
        /// Camera Exposure time
        /// </summary>
        public int CameraExposureTime { get; set; }

        /// <summary>
        /// Camera gain
        /// </summary>
        public int CameraGain { get; set; }

        /// <summary>
        /// Image Taken Time
        /// </summary>
        public DateTime ImageTakenTime { get; set; }

        /// <summary>
        /// The capture duration of the image
        /// </summary>
        public int CaptureDuration { get; set; }

        /// <summary>
        /// The camera pixel ratio
        /// </summary>
        public float PixelRatio { get; set; }

        /// <summary>
        /// Element names here differ from the property names (CameraInformation, ExposureTime,
        /// Gain, Timestamp), so renaming a property does not change the XMP, except for PixelRatio
        /// and CaptureDuration, which use nameof.
        /// </summary>
        public override string ToString()
        {
            return $"\t\t\t<QX700:CameraInformation>{CameraInformations}</QX700:CameraInformation>\r\n" +
                $"\t\t\t<QX700:ExposureTime>{CameraExposureTime}</QX700:ExposureTime>\r\n" +
                   $"\t\t\t<QX700:Gain>{CameraGain}</QX700:Gain>\r\n" +
                   $"\t\t\t<QX700:{nameof(PixelRatio)}>{PixelRatio}</QX700:{nameof(PixelRatio)}>\r\n" +
                   $"\t\t\t<QX700:{nameof(CaptureDuration)}>{CaptureDuration}</QX700:{nameof(CaptureDuration)}>\r\n" +
                   $"\t\t\t<QX700:Timestamp>{ImageTakenTime:yyyy-MM-dd HH:mm:ss.fff}</QX700:Timestamp>\r\n";
        }
    }
}
