/*
 * Builds the request that writes one loop of a heating-plate cycle as five single bytes: the
 * plate, the loop id, the iteration count, and the ids sIdStartLoop and sIdEndLoop.
 */
using CommonData;
using Robotic.Com232;
namespace Robotic.BoardCommunication.Data
{
    public class BData_I_WriteCycleLoop : BoardData, IBData_I_WriteCycleLoop
    {
        public CommonDataEnumTypes.HeatingPlateID sHeatingPlate { get; set; }
        public byte sIdLoop { get; set; }
        public byte sNbIter { get; set; }
        public byte sIdStartLoop { get; set; }
        public byte sIdEndLoop { get; set; }

        public BData_I_WriteCycleLoop() : base()
        {
            BoardDataId = nameof(BData_I_WriteCycleLoop);
            FunctionCode = (byte)ReadWriteFunctionCode.WriteCycleLoop;
            sHeatingPlate = 0;
            sIdLoop = 0;
            sNbIter = 0;
            sIdStartLoop = 0;
            sIdEndLoop = 0;
        }

        public override byte[] BuildData()
        {
            // Each field is one byte, so sNbIter and the ids range from 0 to 255, and the plate
            // enum is narrowed to its byte value. The board tells the fields apart by their
            // position.
            return new List<byte>() { (byte)sHeatingPlate, sIdLoop, sNbIter, sIdStartLoop, sIdEndLoop }.ToArray();
        }

        public override string BuiltDataToString()
        {
            return $"{nameof(sHeatingPlate)}={sHeatingPlate}{LogDataSeparator}{nameof(sIdLoop)}={sIdLoop}{LogDataSeparator}{nameof(sNbIter)}={sNbIter}{LogDataSeparator}{nameof(sIdStartLoop)}={sIdStartLoop}{LogDataSeparator}{nameof(sIdEndLoop)}={sIdEndLoop}";
        }
    }
}
