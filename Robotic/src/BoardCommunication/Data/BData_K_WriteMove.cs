/*
 * Builds the move request for one axis: the signed step count first, then the direction byte, then
 * the axis number narrowed to one byte.
 */
using Robotic.Com232;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_K_WriteMove : BoardData, IBData_K_WriteMove
    {
        public int sPositionStep { get; set; }
        public byte sDirection { get; set; }
        public ushort sAxis { get; set; }

        public BData_K_WriteMove() : base()
        {
            BoardDataId = nameof(BData_K_WriteMove);
            FunctionCode = (byte)ReadWriteFunctionCode.WriteMove;
            sPositionStep = 0;
            sDirection = 0;
            sAxis = 0;
        }

        public override byte[] BuildData()
        {
            List<byte> dataArrayToSend = new List<byte>();

            // The position is an int, so it can be negative, and its bytes come from
            // Conversions.IntToBytes. The direction and axis bytes follow it, so the board finds
            // them right after the position bytes.
            dataArrayToSend.AddRange(Conversions.IntToBytes(sPositionStep));
            dataArrayToSend.Add(sDirection);
            dataArrayToSend.Add((byte)sAxis);
            return dataArrayToSend.ToArray();
        }
        public override string BuiltDataToString()
        {
            return $"{nameof(sPositionStep)}={sPositionStep}{LogDataSeparator}{nameof(sDirection)}={sDirection}{LogDataSeparator}{nameof(sAxis)}={sAxis}";
        }
    }
}
