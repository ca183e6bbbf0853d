/*
 * Declares P/Invoke entry points into two native camera libraries: USBDisplay.dll for display,
 * resolution, image retrieval and file saving, and UsbcamCX3IMX249.dll for initialization, camera
 * selection, exposure, gain, sensor mode and raw registers. All use the Cdecl convention. Most
 * functions report success as a bool. The wrappers in this namespace call them only inside lambdas
 * handed to ICameraBoardDriver.ExecuteBoardCommand_Camera.
 */
using System;
using System.Runtime.InteropServices;

namespace Robotic.Optical.Wrappers
{
    /// <summary>
    /// Holds only static extern declarations; it is never instantiated.
    /// </summary>
    class CynoveAPI
    {

        /// <summary>
        /// Returns the camera count directly as an int, unlike Init, which reports it through an
        /// out parameter.
        /// </summary>
        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetNumberOfCamera();

        /// <summary>
        /// Four 16-bit version numbers come back through out parameters; nothing is returned.
        /// </summary>
        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Cynove_GetVersions(out ushort fpgaVersion, out ushort firmwareVersion, out ushort driverVersion, out ushort dll_usbcamVersion1);

        /// <summary>
        /// The first value is 16-bit and the other two are 32-bit; InfosWrapper keeps only the
        /// first.
        /// </summary>
        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Cynove_GetVersions2(out ushort dll2_version, out uint rawtoolbox_lib, out uint rawtoolbox_dll);

        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CYNOVE_SerialPartiel(out uint serialNumber);

        /// <summary>
        /// The two IntPtr arguments are passed through as raw pointers, so the caller must allocate
        /// name buffers large enough and free them afterwards.
        /// </summary>
        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool GetCamera(int index, IntPtr sPluginName, IntPtr sCameraName);

        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool DestroyDisplayWindow();

        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int VideoGetNumberOfSupportedResolution();

        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool VideoSetResolution(int nResolution);

        /// <summary>
        /// Width and height are passed by ref, so the native side writes them into the caller's
        /// variables.
        /// </summary>
        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool VideoGetResolution(int nResolution, ref int nWidth, ref int nHeight);

        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void VideoPreview(int visible);

        /// <summary>
        /// A byte array is blittable, so it is passed as a pinned pointer and native writes land
        /// directly in it. The C# long is 64-bit, so pSize points at an 8-byte integer.
        /// </summary>
        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool GetNewImage(byte[] pData, ref long pSize);

        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool Init(out int numberOfCamsDetected);

        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool Destroy();

        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool CYNOVE_SelectCamera(int camera);

        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool GetNewImageWithoutProcessing();

        /// <summary>
        /// With the default DllImport CharSet the filename string is marshaled as ANSI.
        /// </summary>
        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool SaveImageToBMP(string filename, byte[] buffer, ref long buffer_length);

        /// <summary>
        /// The struct goes by reference using the fixed-size inline string layout defined in
        /// CynoveType.SelectedCameraStruct.
        /// </summary>
        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool InitDisplayWindow(IntPtr HwndParent, IntPtr pClientRect, ref CynoveType.SelectedCameraStruct pStructCamera, uint message, int DisplayMode);

        /// <summary>
        /// The exposure value is taken as a double here, whereas CYNOVE_SetExpoTime takes an int;
        /// SettingsWrapper uses only this double pair.
        /// </summary>
        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool CYNOVE_SetExpoTriggered(double val);

        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool CYNOVE_GetExpoTriggered(ref double val);

        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool CYNOVE_SetExpoTime(int val);

        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool CYNOVE_GetExpoTime(ref int val);

        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool CYNOVE_SetGeneralGain(int nGeneralGain);

        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool CYNOVE_GetGeneralGain(ref int nGeneralGain);

        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool CYNOVE_Trigger();

        /// <summary>
        /// The mode is a plain int; no enum is enforced at this boundary.
        /// </summary>
        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool CYNOVE_SetSensorMode(int Mode);

        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool CYNOVE_GetSensorMode(ref int Mode);

        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool StoreImage(int num);

        /// <summary>
        /// The bool normalized argument uses the default bool marshaling, a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool SaveImageToTIFF(string filename, byte[] buffer, ref long buffer_length, bool normalized);

        [DllImport("USBDisplay.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool PostProcessingSetOrientation(int rotation, int mirror_v, int mirror_h);

        /// <summary>
        /// Both address and value are 16-bit. SettingsWrapper first writes to address 0xFFFE to
        /// choose the register bank before accessing a sensor register.
        /// </summary>
        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool CYNOVE_SetRegister(UInt16 address, UInt16 value);

        [DllImport("UsbcamCX3IMX249.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool CYNOVE_GetRegister(UInt16 address, ref UInt16 value);

    }
}
