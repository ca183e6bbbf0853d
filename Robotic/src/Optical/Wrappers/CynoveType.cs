/*
 * Groups the value types and constants exchanged with the Cynove native calls.
 * SelectedCameraStruct is passed by reference to InitDisplayWindow, and its MarshalAs attributes
 * fix the inline string sizes so the struct's layout does not depend on the strings' lengths.
 */
namespace Robotic.Optical.Wrappers;

using System.Runtime.InteropServices;


public class CynoveType
{
    /// <summary>
    /// Declared as a class, so it is a reference type, unlike the two structs below.
    /// </summary>
    public class RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    public const int CAMERA_USB_TYPE = 1;

    /// <summary>
    /// Values are numbered 0 to 4 in declaration order.
    /// </summary>
    public enum Mode
    {
        SENSOR_NORMAL,
        SENSOR_FREEZE,
        SENSOR_TRIGGERED,
        SENSOR_ACQUIRED,
        SENSOR_REPEAT
    }

    /// <summary>
    /// Define selected camera features
    /// </summary>
    public struct SelectedCameraStruct
    {
        public int Type;
        public int Param;
        /// <summary>
        /// ByValTStr embeds a fixed 256-character buffer; a longer string is truncated to leave
        /// room for the terminating null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string sString;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string sDisplayPluginName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string sParameterPluginName;
    };

    /// <summary>
    /// Field sizes add up to 40 bytes (nine 4-byte ints plus two 2-byte shorts) in sequential
    /// layout.
    /// </summary>
    public struct BITMAPINFOHEADER
    {
        public int biSize;
        public int biWidth;
        public int biHeight;
        public short biPlanes;
        public short biBitCount;
        public int biCompression;
        public int biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public int biClrUsed;
        public int biClrImportant;
    };
}
