/*
 * Read command with function code 4. Its answer payload is parsed into an activation flag and a
 * pressure set point.
 */
using Robotic.Com232;
using Utility;
using CommonException.Data;

namespace Robotic.BoardCommunication.Data
{
    public class BData_04_ReadRegulTank : BoardData, IBData_04_ReadRegulTank
    {
        public bool rActiv { get; set; }
        public uint rPressureSetPoint { get; set; }

        public BData_04_ReadRegulTank()
        {
            BoardDataId = nameof(BData_04_ReadRegulTank);
            FunctionCode = 4;
            rActiv = false;
            rPressureSetPoint = 0;
        }


        /// <summary>
        /// Needs at least three bytes: byte 0 is compared with BoardDataRet.YES, and bytes 1 and 2
        /// form the set point. A two-byte answer leaves both properties unchanged and returns
        /// AnswerInsufficientDataLength. Bytes after the third are ignored.
        /// </summary>
        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            ErrorCodesBoardDriverIndex retCode = ErrorCodesBoardDriverIndex.NoError;

            base.ParseData(dataArray);

            if (dataArray.Length > 2)
            {
                this.rActiv = (dataArray[0] == (byte)CommonDataEnumTypes.BoardDataRet.YES);
                this.rPressureSetPoint = Conversions.BytesToUshort(dataArray[1], dataArray[2]);
            }
            else
            {
                /*bad shape!!*/
                retCode = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }
            return retCode;
        }

        public override string ParsedDataToString()
        {            
            string dataString = $"{nameof(rActiv)}={rActiv}{LogDataSeparator}{nameof(rPressureSetPoint)}={rPressureSetPoint}";

            return dataString;
        }
    }
}
