/*
 * Builds the request that asks the board to write default driver parameters for one axis; the
 * payload is a single byte holding sAxis.
 */
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    public class BData_D_WriteAxisDriverDefaultParameters : BoardData, IBData_D_WriteAxisDriverDefaultParameters
    {
        public ushort sAxis { get; set; }

        public BData_D_WriteAxisDriverDefaultParameters() : base()
        {
            BoardDataId = nameof(BData_D_WriteAxisDriverDefaultParameters);
            FunctionCode = (byte)ReadWriteFunctionCode.WriteDefaultParametersValue;
            sAxis = 0;
        }

        public override byte[] BuildData()
        {
            // Only the low byte of sAxis is sent, so an axis number of 256 goes out as 0.
            return new List<byte>() { (byte)sAxis }.ToArray();
        }

        public override string BuiltDataToString()
        {
            return $"{nameof(sAxis)}={sAxis}";
        }
    }
}
