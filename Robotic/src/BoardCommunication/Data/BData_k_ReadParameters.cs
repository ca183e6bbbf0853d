/*
 * Reads back the gains of one PID. BuildData sends the PID selector character as one byte, and
 * ParseData decodes three floats from a thirteen-byte answer into rKp, rKi and rKd.
 */
using CommonException.Data;
using Robotic.Com232;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_k_ReadParameters : BoardData, IBData_k_ReadParameters
    {
        public char sPIDNumber { get; set; }
        public float rKp { get; set; }
        public float rKi { get; set; }
        public float rKd { get; set; }

        public BData_k_ReadParameters() : base()
        {
            BoardDataId = nameof(BData_k_ReadParameters);
            FunctionCode = (byte)ReadWriteFunctionCode.ReadPIDParameters;
            sPIDNumber = '0';
            rKp = 0;
            rKi = 0;
            rKd = 0;
        }

        public override byte[] BuildData()
        {
            // The char is cut to its low byte, so '3' is sent as 51.
            return new List<byte>() { (byte)sPIDNumber }.ToArray();

        }
        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            base.ParseData(dataArray);

            // Byte 0 of the answer is not read, and sPIDNumber is not updated from it. The gains
            // start at byte 1 and take four bytes each, so 1 + 3 × 4 = 13 bytes are required.
            if (dataArray.Length >= 13)
            {
                rKp = Conversions.BytesToFloat(dataArray[1], dataArray[2], dataArray[3], dataArray[4]);
                rKi = Conversions.BytesToFloat(dataArray[5], dataArray[6], dataArray[7], dataArray[8]);
                rKd = Conversions.BytesToFloat(dataArray[9], dataArray[10], dataArray[11], dataArray[12]);

            }
            else
            {
                // A short answer leaves the previous gains unchanged.
                return ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }
            return ErrorCodesBoardDriverIndex.NoError;
        }
        public override string BuiltDataToString()
        {
            return $"{nameof(sPIDNumber)}={sPIDNumber}";
        }
        public override string ParsedDataToString()
        {
            return $"{nameof(rKp)}={rKp}{LogDataSeparator}{nameof(rKi)}={rKi}{LogDataSeparator}{nameof(rKd)}={rKd}";
        }
    }
}
