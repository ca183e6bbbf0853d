/*
 * Requests, with function 0x12, the calibration stored for the channel in sNumThermo, and decodes
 * the answer into rNumThermo, rSlopeADC, rOffsetADC and rDAC10V. The request payload is the single
 * channel byte. The answer carries its own channel id, held separately from the requested one.
 */
using CommonDataEnumTypes;
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;
using System.Linq;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_12_ReadCalibration : BoardData, IBData_12_ReadCalibration
    {
        public ThermoID sNumThermo { get; set; }
        public ThermoID rNumThermo { get; set; }
        public float rSlopeADC { get; set; }
        public float rOffsetADC { get; set; }
        public ushort rDAC10V { get; set; }

        public BData_12_ReadCalibration()
        {
            BoardDataId = "BData_12_ReadCalibration";
            FunctionCode = 0x12;

            sNumThermo = 0;
            rNumThermo = 0;
            rSlopeADC = 0;
            rOffsetADC = 0;
            rDAC10V = 0;
        }

        public override byte[] BuildData()
        {
            return new List<byte> { (byte)sNumThermo }.ToArray();
        }


        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            ErrorCodesBoardDriverIndex _ret = ErrorCodesBoardDriverIndex.NoError;
            base.ParseData(dataArray);
            // 11 bytes are needed: channel id at 0, slope in 1 to 4, offset in 5 to 8, and DAC
            // value in 9 and 10. With fewer, AnswerInsufficientDataLength is returned and the r
            // properties keep their earlier values, which start at 0.
            if (dataArray.Length >= 11)
            {
                // The byte is cast to ThermoID with no range check, so an undefined value is kept
                // and shows as a number in the log.
                rNumThermo = (ThermoID)dataArray[0];
                rSlopeADC = Conversions.BytesToFloat(dataArray[1], dataArray[2], dataArray[3], dataArray[4]);
                rOffsetADC = Conversions.BytesToFloat(dataArray[5], dataArray[6], dataArray[7], dataArray[8]);
                rDAC10V = Conversions.BytesToUshort(dataArray[9], dataArray[10]);
            }
            else _ret = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            return _ret;
        }

        public override string BuiltDataToString()
            => $"{nameof(sNumThermo)}={sNumThermo}";

        public override string ParsedDataToString()
            => $"{nameof(rNumThermo)}={rNumThermo}{LogDataSeparator}{nameof(rSlopeADC)}={rSlopeADC}{LogDataSeparator}{nameof(rOffsetADC)}={rOffsetADC}{LogDataSeparator}{nameof(rDAC10V)}={rDAC10V}";
    }
}
