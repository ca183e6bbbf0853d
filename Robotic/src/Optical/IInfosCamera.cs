using Robotic.Optical.Wrappers;
using static Robotic.Optical.Wrappers.CynoveType;

namespace Robotic.Optical
{
    /// <summary>
    /// Interface of Camera for infosOnDevices
    /// </summary>
    /// <remarks>
    /// No res function deson ot not open or close the camera
    /// </remarks>
    public interface IInfosCamera
    {
        /// <summary>
        /// Get infos on camera detected (index / name of DLL / name of camera )
        /// </summary>
        /// <param name="nbCameras">number of camera detected</param>
        /// <param name="cameraVersions">the camera versions from parameters file</param>
        /// <returns>SelectedCamera for other function in driver (usb and camera)</returns>
        SelectedCameraStruct GetInfosOnDevices(out int nbCameras, CameraVersions cameraVersions);
    }
}
