/*
 * Holds camera version strings and a serial number, filled from the device by InfosCamera or from
 * expected parameters by CameraModule.
 */
namespace Robotic.Optical
{
    /// <summary>
    /// Defines the <see cref="CameraVersions"/>.
    /// </summary>
    public class CameraVersions
    {
        public string FPGA_Version { get; set; }

        public string FirmwareVersion { get; set; }

        public string Driver_Version { get; set; }

        public string Dll_UsbCam_Version { get; set; }

        public string Dll_UsbDisplay_Version { get; set; }

        public string SerialNumber { get; set; }
    }
}
