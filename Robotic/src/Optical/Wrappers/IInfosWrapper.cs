using CommonData.Data;
using static Robotic.Optical.Wrappers.CynoveType;

namespace Robotic.Optical.Wrappers
{
    /// <summary>
    /// Wrapper for camera dll function:
    /// Info on devices retrieved by this function are :
    /// - number of camera detected
    /// - firmware and drivers version
    /// - serial number
    /// </summary>
    public interface IInfosWrapper
    {



        /// <summary>
        /// Get number of camera connected on USB interface
        /// </summary>
        /// <returns></returns>
        int GetNumberOfCamera();

        /// <summary>
        /// Retrieve name of camera from driver pointer address
        /// </summary>
        /// <param name="index">Index of camera detected</param>
        /// <param name="sPluginName">dll display name required to start acquisiiton</param>
        /// <param name="sCameraName">name of the camera</param>
        /// <returns></returns>
        bool GetCamera(int index, nint sPluginName, nint sCameraName);

        /// <summary>
        /// Get versions from camera connected to USB interface
        /// </summary>
        /// <param name="fpgaVersion">FPGA version retreived from sensor</param>
        /// <param name="firmwareVersion">Firmaware version retrieved from sensor</param>
        /// <param name="driverVersion">Driver version retrieved from sensor</param>
        /// <param name="dll_usbcamVersion1">Usb camera version retrieved first value</param>
        /// <param name="dll_usbcamVersion2">Usb camera version retrieved second value such as : versionm1.dll_usbcamVersion1.dll_usbcamVersion2</param>
        bool GetVersions(out ushort fpgaVersion, out ushort firmwareVersion, out ushort driverVersion, out ushort dll_usbcamVersion1, out ushort dll_usbcamVersion2);
        /// <summary>
        /// Get serial number of this camera
        /// </summary>
        /// <param name="serialNumber"></param>
        bool GetSerialNumber(out uint serialNumber);
    }
}
