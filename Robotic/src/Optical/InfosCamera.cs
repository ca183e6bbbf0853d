/*
 * Finds the camera through IInfosWrapper and reports its identity and versions. GetInfosOnDevices
 * counts the cameras and marks the shared board driver present when at least one is seen. When
 * present, it reads the name and instance strings of camera 0 into a struct and fills the caller's
 * CameraVersions. CameraModule.Initialize calls it repeatedly until the count is non-zero.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Robotic.Optical.Wrappers;
using static Robotic.Optical.Wrappers.CynoveType;

namespace Robotic.Optical
{
    public class InfosCamera : IInfosCamera
    {
        private readonly ICameraBoardDriver _cameraBoard;
        private readonly IInfosWrapper _infosWrapper;

        public InfosCamera(ICameraBoardDriver cameraBoard, IInfosWrapper infosWrapper)
        {
            _infosWrapper = infosWrapper;
            _cameraBoard = cameraBoard;
        }

        public SelectedCameraStruct GetInfosOnDevices(out int nbCameras, CameraVersions cameraVersions)
        {
            SelectedCameraStruct theCamera = new SelectedCameraStruct();
            
            // Get number of camera
            nbCameras = _infosWrapper.GetNumberOfCamera();
            Trace.TraceInformation($"{nameof(InfosCamera)}.{nameof(GetInfosOnDevices)}", $"number connected camera: '{nbCameras}'");
            // Sometimes the number of cameras is equal to 0, but the camera is in fact present

            if (nbCameras >= 1)
            {
                _cameraBoard.IsCameraPresent = true;
            }

            // Also true when the flag was set earlier. The count is then forced to 1, which ends
            // CameraModule's polling loop.
            if (_cameraBoard.IsCameraPresent)
            {
                nbCameras = 1;
                IntPtr[] pName = new IntPtr[1];
                IntPtr[] pInstance = new IntPtr[1];
                // Unmanaged buffers of 128 and 256 bytes for the wrapper to write into. They are
                // read as null-terminated ANSI strings and freed at the end of this block.
                pName[0] = Marshal.AllocHGlobal(128);
                pInstance[0] = Marshal.AllocHGlobal(256);

                _infosWrapper.GetCamera(0, pName[0], pInstance[0]);
                theCamera.sParameterPluginName = Marshal.PtrToStringAnsi(pName[0]);
                theCamera.sString = Marshal.PtrToStringAnsi(pInstance[0]);
                theCamera.Type = 1;
                System.Diagnostics.Trace.TraceInformation($"{nameof(InfosCamera)}.{nameof(GetInfosOnDevices)}", "infos connected camera: '" + theCamera.sParameterPluginName + "'");

                ushort fpgaVer = 0, firmwVer = 0, driverVer = 0, dllV = 0, dllU = 0;
                uint serial = 0;
                _infosWrapper.GetVersions(out fpgaVer, out firmwVer, out driverVer, out dllV, out dllU);
                _infosWrapper.GetSerialNumber(out serial);

                // X4 gives four upper-case hex digits, so 26 becomes "001A". The driver version
                // and serial number are written in decimal instead.
                cameraVersions.FPGA_Version = fpgaVer.ToString("X4");
                cameraVersions.FirmwareVersion = firmwVer.ToString("X4");
                cameraVersions.Driver_Version = driverVer.ToString();
                cameraVersions.Dll_UsbCam_Version = dllV.ToString("X4");
                cameraVersions.Dll_UsbDisplay_Version = dllU.ToString("X4");
                cameraVersions.SerialNumber = serial.ToString();

                Marshal.FreeHGlobal(pName[0]);
                Marshal.FreeHGlobal(pInstance[0]);
            }
            else
            {
                Trace.TraceInformation(nameof(InfosCamera) + ".GetInfosOnDevices - no camera connected");
            }

            return theCamera;
        }
    }
}
