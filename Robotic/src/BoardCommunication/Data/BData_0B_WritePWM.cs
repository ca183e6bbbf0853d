/*
 * Sends function 0x0B with a one-byte payload holding sPWM exactly as set, with no range check.
 */
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_0B_WritePWM : BoardData, IBData_0B_WritePWM
    {
        public byte sPWM { get; set; }

        public BData_0B_WritePWM()
        {
            BoardDataId = "BData_0B_WritePWM";
            FunctionCode = 0x0B;

            // This is the value sent when the caller sets nothing else.
            sPWM = 100;
        }

        public override byte[] BuildData()
        {
            return new List<byte> { sPWM }.ToArray();
        }

        public override string BuiltDataToString()
            => $"{nameof(sPWM)}={sPWM}";
    }
}
