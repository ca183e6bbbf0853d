/*
 * Turns a board reply for function code 0x41 into inlet and outlet temperature floats and formats
 * them for logging. ParseData fills the two properties, which keep their last values between
 * calls, and ParsedDataToString reads them back joined by LogDataSeparator.
 */
using CommonException.Data;
using Robotic.Com232;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Decodes two 4 byte floats: inlet temperature from bytes 0 to 3, outlet from bytes 4 to 7.
    /// </summary>
    public class BData_A_ReadInOutTemperatures : BoardData, IBData_A_ReadInOutTemperatures
    {
        public float rInTemperature { get; set; }
        public float rOutTemperature { get; set; }

        public BData_A_ReadInOutTemperatures()
        {
            BoardDataId = "BData_A_ReadInOutTemperatures";
            // Function code tied to this reply type; the LED regulation reply uses 0x42.
            FunctionCode = 0x41;

            rInTemperature = 0;
            rOutTemperature = 0;
        }

        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            ErrorCodesBoardDriverIndex _ret = ErrorCodesBoardDriverIndex.NoError;
            // Base parsing runs before the length check, so it also sees short replies.
            base.ParseData(dataArray);
            // Eight bytes are required; shorter replies keep earlier temperatures and report
            // invalid.
            if (dataArray.Length >= 8)
            {
                // Bytes after the eighth are ignored, so a 12 byte reply decodes only its first
                // eight bytes.
                rInTemperature = Conversions.BytesToFloat(dataArray[0], dataArray[1], dataArray[2], dataArray[3]);
                rOutTemperature = Conversions.BytesToFloat(dataArray[4], dataArray[5], dataArray[6], dataArray[7]);
            }
            else _ret = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            return _ret;
        }

        public override string ParsedDataToString()
            => $"{nameof(rInTemperature)}={rInTemperature}{LogDataSeparator}{nameof(rOutTemperature)}={rOutTemperature}";
    }
}
