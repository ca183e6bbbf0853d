/*
 * Asks the board, with function 0x0A, for the regulation settings of the channel named in
 * sNumThermo, and decodes the answer into the r-prefixed properties. The request carries only that
 * one byte. The answer echoes its own channel id, which is held separately in rNumThermo.
 */
using CommonDataEnumTypes;
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_0A_ReadRegulThermo : BoardData, IBData_0A_ReadRegulThermo
    {
        public ThermoID sNumThermo { get; set; }
        public ThermoID rNumThermo { get; set; }
        public bool rActiv { get; set; }
        public uint rPressureSetPoint { get; set; }
        public float rPressureSlope { get; set; }

        public BData_0A_ReadRegulThermo()
        {
            BoardDataId = "BData_0A_ReadRegulThermo";
            FunctionCode = 0x0A;

            rActiv = false;
            rPressureSetPoint = 0;
        }

        public override byte[] BuildData()
        {
            return new List<byte> { (byte)sNumThermo }.ToArray();
        }

        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            ErrorCodesBoardDriverIndex _ret = ErrorCodesBoardDriverIndex.NoError;
            base.ParseData(dataArray);
            // The answer needs 8 bytes: channel id at 0, activation flag at 1, set point in 2 and
            // 3, and slope in 4 to 7. A shorter payload returns AnswerInsufficientDataLength and
            // leaves every r property unchanged.
            if (dataArray.Length >= 8)
            {
                rNumThermo = (ThermoID)dataArray[0];
                // Only a byte equal to exactly 1 counts as active, so 2 or 0xFF read as false.
                rActiv = (dataArray[1] == 1);
                // The two bytes decode to a ushort that widens into the uint property, so the
                // value never exceeds 65535.
                rPressureSetPoint = Conversions.BytesToUshort(dataArray[2], dataArray[3]);
                rPressureSlope = Conversions.BytesToFloat(dataArray[4], dataArray[5], dataArray[6], dataArray[7]);
            }
            else _ret = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            return _ret;
        }

        public override string BuiltDataToString()
            => $"{nameof(sNumThermo)}={sNumThermo}";

        public override string ParsedDataToString()
            => $"{nameof(rNumThermo)}={rNumThermo}{LogDataSeparator}{nameof(rActiv)}={rActiv}{LogDataSeparator}{nameof(rPressureSetPoint)}={rPressureSetPoint}{LogDataSeparator}{nameof(rPressureSlope)}={rPressureSlope}";
    }
}
