/*
 * Builds the request that writes PID gains: one byte selecting the PID, then Kp, Ki and Kd as
 * float encodings, in that order.
 */
using Robotic.Com232;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_K_WriteParameters : BoardData, IBData_K_WriteParameters
    {
        public char sPIDNumber { get; set; }
        public float sKp { get; set; }
        public float sKi { get; set; }
        public float sKd { get; set; }

        public BData_K_WriteParameters() : base()
        {
            BoardDataId = nameof(BData_K_WriteParameters);
            FunctionCode = (byte)ReadWriteFunctionCode.WritePIDParameters;
            // The default PID selector is the character '0', which is sent as byte 48, not 0.
            sPIDNumber = '0';
            sKp = 0;
            sKi = 0;
            sKd = 0;
        }

        public override byte[] BuildData()
        {
            // Casting the char keeps only its low byte, so a digit such as '2' goes out as 50. The
            // three gains follow in the fixed order the board reads them.
            List<byte> dataArrayToSend = new List<byte>() { (byte)sPIDNumber };

            dataArrayToSend.AddRange(Conversions.FloatToBytes(sKp));
            dataArrayToSend.AddRange(Conversions.FloatToBytes(sKi));
            dataArrayToSend.AddRange(Conversions.FloatToBytes(sKd));

            return dataArrayToSend.ToArray();
        }
        public override string BuiltDataToString()
        {
            return $"{nameof(sPIDNumber)}={sPIDNumber}{LogDataSeparator}{nameof(sKp)}={sKp}{LogDataSeparator}{nameof(sKi)}={sKi}{LogDataSeparator}{nameof(sKd)}={sKd}";
        }
    }
}
