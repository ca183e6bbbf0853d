/*
 * Runs camera information queries, namely the camera list, camera count, component versions and a
 * serial number, through the board driver's ExecuteBoardCommand_Camera, copying results from
 * locals because out parameters cannot be captured by lambdas. Every method except GetCamera
 * returns true regardless of what the driver reports.
 */
using System;
using System.Diagnostics;

namespace Robotic.Optical.Wrappers
{
    internal class InfosWrapper : IInfosWrapper
    {
        private ICameraBoardDriver _cameraBoard;

        public InfosWrapper(ICameraBoardDriver cameraBoard)
        {
            _cameraBoard = cameraBoard;
        }

        private bool ExecuteCameraAction(Func<bool> cameraAction)
        {
            return _cameraBoard.ExecuteBoardCommand_Camera(nameof(FeaturesWrapper), cameraAction);
        }

        public bool GetCamera(int index, IntPtr sPluginName, IntPtr sCameraName)
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI: GetCamera");
            // The name pointers are forwarded untouched, and the caller owns their buffers.
            return ExecuteCameraAction(() => CynoveAPI.GetCamera(index, sPluginName, sCameraName));
        }

        public int GetNumberOfCamera()
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI: GetNumberOfCamera");
            int nb = 0;
            // Returns 0 if the action is not run.
            ExecuteCameraAction(() => { nb = CynoveAPI.GetNumberOfCamera(); return true; });
            return nb;
        }

        public bool GetVersions(out ushort fpgaVersion, out ushort firmwareVersion, out ushort driverVersion, out ushort dll_usbcamVersion1, out ushort dll_usbcamVersion2)
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI: GetVersions");

            ushort fpga = 0;
            ushort firmware = 0;
            ushort driver = 0;
            ushort dll1 = 0;
            ushort dll2 = 0;
            ExecuteCameraAction(() => { CynoveAPI.Cynove_GetVersions(out fpga, out firmware, out driver, out dll1); return true; });
            // These are two separate driver calls. From the second, only the first value is kept,
            // and the two uint outputs are discarded.
            ExecuteCameraAction(() => { uint bogus1, bogus2; CynoveAPI.Cynove_GetVersions2(out dll2, out bogus1, out bogus2); return true; });
            fpgaVersion = fpga;
            firmwareVersion = firmware;
            driverVersion = driver;
            dll_usbcamVersion1 = dll1;
            dll_usbcamVersion2 = dll2;
            // All five outputs are assigned even if the driver did not run the actions, in which
            // case they stay 0.
            return true;
        }

        public bool GetSerialNumber(out uint serialNumber)
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI: GetSerialNumber");
            uint serial = 0;
            // The serial number is 0 if the action does not run.
            ExecuteCameraAction(() => { CynoveAPI.CYNOVE_SerialPartiel(out serial); return true; });
            serialNumber = serial;
            return true;
        }
    }
}
