/*
 * Board data record with high and low fan PWM values as bytes and high and low temperature
 * thresholds as floats.
 */
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_h_WriteFanPWM : Com232.IBoardData
    {
        byte sFanPWMHighSpeed { get; set; }
        byte sFanPWMLowSpeed { get; set; }
        float sTempThresholdHigh { get; set; }
        float sTempThresholdLow { get; set; }
    }
}
