/*
 * Builds the payload of function 0x42 for an ImfArea from two colour-and-delay pairs. BuildData
 * clamps both delays before writing, so BuiltDataToString, when called afterwards, logs the values
 * actually put in the payload.
 */
using CommonDataEnumTypes;
using CommonException.Data;
using Robotic.Com232;
using System;
using System.Collections.Generic;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_B_WriteSetBlink : BoardData, IBData_B_WriteSetBlink
    {
        public ImfArea sArea { get; set; }
        public byte sRed1 { get; set; }
        public byte sGreen1 { get; set; }
        public byte sBlue1 { get; set; }
        public ushort sDelay1 { get; set; }
        public byte sRed2 { get; set; }
        public byte sGreen2 { get; set; }
        public byte sBlue2 { get; set; }
        public ushort sDelay2 { get; set; }

        public BData_B_WriteSetBlink()
        {
            BoardDataId = "BData_B_WriteSetBlink";
            FunctionCode = 0x42;

            sArea = (ImfArea)0;
            sRed1 = 0;
            sGreen1 = 0;
            sBlue1 = 0;
            sRed2 = 0;
            sGreen2 = 0;
            sBlue2 = 0;
            sDelay1 = 0;
            sDelay2 = 0;
        }

        public override byte[] BuildData()
        {
            // A delay of 0 is raised to 1 and written back to the property, so the payload never
            // holds a zero delay. For example, sDelay1 = 0 goes out as 1, while 250 stays 250.
            sDelay1 = Math.Max((ushort)1, sDelay1);
            sDelay2 = Math.Max((ushort)1, sDelay2);
            // Both colours come before both delays, rather than each colour being grouped with its
            // own delay as the properties are declared.
            List<byte> _dataByteList = new List<byte> { (byte)sArea, sRed1, sGreen1, sBlue1, sRed2, sGreen2, sBlue2 };
            _dataByteList.AddRange(Conversions.UshortToBytes(sDelay1));
            _dataByteList.AddRange(Conversions.UshortToBytes(sDelay2));
            return _dataByteList.ToArray();
        }

        public override string BuiltDataToString()
            => $"{nameof(sArea)}={sArea}{LogDataSeparator}{nameof(sRed1)}={sRed1}{LogDataSeparator}{nameof(sGreen1)}={sGreen1}{LogDataSeparator}{nameof(sBlue1)}={sBlue1}{LogDataSeparator}{nameof(sRed2)}={sRed2}{LogDataSeparator}{nameof(sGreen2)}={sGreen2}{LogDataSeparator}{nameof(sBlue2)}={sBlue2}{LogDataSeparator}{nameof(sDelay1)}={sDelay1}{LogDataSeparator}{nameof(sDelay2)}={sDelay2}";
    }
}
