/*
 * Builds the fan PWM request: the high-speed and low-speed PWM bytes first, then the high and low
 * temperature thresholds as float encodings.
 */
using Robotic.Com232;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_h_WriteFanPWM : BoardData, IBData_h_WriteFanPWM
    {
        public byte sFanPWMHighSpeed { get; set; }
        public byte sFanPWMLowSpeed { get; set; }
        public float sTempThresholdHigh { get; set; }
        public float sTempThresholdLow { get; set; }

        public BData_h_WriteFanPWM() : base()
        {
            BoardDataId = nameof(BData_h_WriteFanPWM);
            FunctionCode = (byte)ReadWriteFunctionCode.WriteFanPWM;
            sFanPWMHighSpeed = 0;
            sFanPWMLowSpeed = 0;
            // Thresholds start at 0.0 and the PWM values at 0, so an unset request sends zero for
            // every field.
            sTempThresholdHigh = 0.0f;
            sTempThresholdLow = 0.0f;
        }

        public override byte[] BuildData()
        {
            // Both PWM values are single bytes from 0 to 255. The board reads the two thresholds
            // right after them, so the field order here fixes the layout.
            List<byte> dataArrayToSend = new List<byte>() { sFanPWMHighSpeed, sFanPWMLowSpeed };
            dataArrayToSend.AddRange(Conversions.FloatToBytes(sTempThresholdHigh));
            dataArrayToSend.AddRange(Conversions.FloatToBytes(sTempThresholdLow));
            return dataArrayToSend.ToArray();
        }
        public override string BuiltDataToString()
        {
            return $"{nameof(sFanPWMHighSpeed)}={sFanPWMHighSpeed}{LogDataSeparator}{nameof(sFanPWMLowSpeed)}={sFanPWMLowSpeed}{LogDataSeparator}{nameof(sTempThresholdHigh)}={sTempThresholdHigh}{LogDataSeparator}{nameof(sTempThresholdLow)}={sTempThresholdLow}";
        }
    }
}
