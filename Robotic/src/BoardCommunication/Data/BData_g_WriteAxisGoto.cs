/*
 * Builds the goto request for one axis: the target position as an int encoding, followed by the
 * axis number in one byte.
 */
using Robotic.Com232;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_g_WriteAxisGoto : BoardData, IBData_g_WriteAxisGoto
    {
        public ushort sAxis { get; set; }
        public int sPositionStep { get; set; }

        public BData_g_WriteAxisGoto() : base()
        {
            BoardDataId = nameof(BData_g_WriteAxisGoto);
            FunctionCode = (byte)ReadWriteFunctionCode.WriteGoto;
            sAxis = 0;
            sPositionStep = 0;
        }

        public override byte[] BuildData()
        {
            List<byte> dataArrayToSend = new List<byte>();

            // The wire order is position then axis, the reverse of the order in the log text, and
            // the axis keeps only its low byte.
            dataArrayToSend.AddRange(Conversions.IntToBytes(sPositionStep));
            dataArrayToSend.Add((byte)sAxis);
            return dataArrayToSend.ToArray();
        }
        public override string BuiltDataToString()
        {
            return $"{nameof(sAxis)}={sAxis}{LogDataSeparator}{nameof(sPositionStep)}={sPositionStep}";
        }
    }
}
