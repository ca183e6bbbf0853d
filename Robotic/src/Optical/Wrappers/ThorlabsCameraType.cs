/*
 * Holds two camera DLL file names and the integer codes for sensor modes and capture modes.
 */
namespace Robotic.Optical.Wrappers
{
    internal static class ConstantOptical
    {
        public const string CYNOVE_DLL_NAME = "UsbcamCX3IMX249.dll";
        public const string USB_DLL_NAME = "USBDisplay.dll";
    }
    /// <summary>
    /// The integer values matter because the sensor-mode calls in IFeaturesWrapper take a plain
    /// int.
    /// </summary>
    public enum SensorMode : int
    {
        SENSOR_NORMAL = 0,
        SENSOR_FREEZE = 1,
        SENSOR_TRIGGERED = 2,
        SENSOR_DATA_ACQUIRED = 3,
        SENSOR_TRIGGER_REPEAT = 4
    }

    public enum CaptureMode : int
    {
        CAPTURE_NORMAL = 0,
        CAPTURE_TRIGGER = 1,
    }
}
