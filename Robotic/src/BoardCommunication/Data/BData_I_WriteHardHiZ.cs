/*
 * Builds the request that asks the board for a hard HiZ on one axis; the whole payload is the axis
 * number in a single byte.
 */
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    public class BData_I_WriteHardHiZ : BoardData, IBData_I_WriteHardHiZ
    {
        public ushort sAxis { get; set; }

        public BData_I_WriteHardHiZ() : base()
        {
            BoardDataId = nameof(BData_I_WriteHardHiZ);
            FunctionCode = (byte)ReadWriteFunctionCode.WriteHardHiZ;
            sAxis = 0;
        }

        public override byte[] BuildData()
        {
            // The ushort axis is cut to its low byte, so 257 is sent as 1.
            return new List<byte>() { (byte)sAxis }.ToArray();
        }

        public override string BuiltDataToString()
        {
            return $"{nameof(sAxis)}={sAxis}";
        }
    }
}
