/*
 * Sends function 0x41 with four bytes: an ImfArea value, then a red, green and blue colour for it.
 */
using CommonDataEnumTypes;
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;

namespace Robotic.BoardCommunication.Data
{
    public class BData_A_WriteSetColor : BoardData, IBData_A_WriteSetColor
    {
        public ImfArea sArea { get; set; }
        public byte sRed { get; set; }
        public byte sGreen { get; set; }
        public byte sBlue { get; set; }

        public BData_A_WriteSetColor()
        {
            BoardDataId = "BData_A_WriteSetColor";
            FunctionCode = 0x41;

            sArea = 0;
            sRed = 0;
            sGreen = 0;
            sBlue = 0;
        }

        public override byte[] BuildData()
        {
            // The order is area, red, green, blue; each colour channel goes out as-is, from 0 to
            // 255, and unset values are 0.
            return new List<byte> { (byte)sArea, sRed, sGreen, sBlue }.ToArray();
        }

        public override string BuiltDataToString()
            => $"{nameof(sArea)}={sArea}{LogDataSeparator}{nameof(sRed)}={sRed}{LogDataSeparator}{nameof(sGreen)}={sGreen}{LogDataSeparator}{nameof(sBlue)}={sBlue}";
    }
}
