/*
 * Turns a board reply for function code 0x42 into LED and board temperatures plus a regulation
 * flag, and formats part of it for logging. ParseData sets all three properties together or none,
 * so a short reply leaves the previous values intact.
 */
using CommonException.Data;
using Robotic.Com232;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Reply is 9 bytes: LED temperature, board temperature, then the regulation flag.
    /// </summary>
    public class BData_B_ReadLedRegul : BoardData, IBData_B_ReadLedRegul
    {
        /// <summary>
        /// Stays false until a valid reply arrives, and turns false again for any flag byte other
        /// than 0x01, such as 0x02 or 0xFF.
        /// </summary>
        public bool rRegulLedActiv { get; set; }
        public float rLedsTemp { get; set; }
        public float rPcbTemp { get; set; }

        public BData_B_ReadLedRegul()
        {
            BoardDataId = "BData_B_ReadLedRegul";
            FunctionCode = 0x42;

            rRegulLedActiv = false;
            rLedsTemp = 0;
            rPcbTemp = 0;
        }

        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            ErrorCodesBoardDriverIndex _ret = ErrorCodesBoardDriverIndex.NoError;
            base.ParseData(dataArray);
            // Nine bytes are required; shorter replies keep earlier values and report invalid.
            if (dataArray.Length >= 9)
            {
                rLedsTemp = Conversions.BytesToFloat(dataArray[0], dataArray[1], dataArray[2], dataArray[3]);
                rPcbTemp = Conversions.BytesToFloat(dataArray[4], dataArray[5], dataArray[6], dataArray[7]);
                // Only 0x01 counts as active.
                rRegulLedActiv = (dataArray[8] == 0x01);
            }
            else _ret = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            return _ret;
        }

        /// <summary>
        /// The log line includes the flag and the LED temperature but not rPcbTemp.
        /// </summary>
        public override string ParsedDataToString()
            => $"{nameof(rRegulLedActiv)}={rRegulLedActiv}{LogDataSeparator}{nameof(rLedsTemp)}={rLedsTemp}";
    }
}
