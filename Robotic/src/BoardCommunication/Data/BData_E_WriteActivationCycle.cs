/*
 * Builds the request that writes activation settings for one heating plate as four bytes: the
 * plate, sIdEC, sNbLoop and the activation flag, in that order.
 */
using CommonData;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    public class BData_E_WriteActivationCycle : BoardData, IBData_E_WriteActivationCycle
    {
        public CommonDataEnumTypes.HeatingPlateID sHeatingPlate { get; set; }
        public byte sIdEC { get; set; }
        public byte sNbLoop { get; set; }
        public bool sActivation { get; set; }

        public BData_E_WriteActivationCycle() : base()
        {
            BoardDataId = nameof(BData_E_WriteActivationCycle);
            FunctionCode = (byte)ReadWriteFunctionCode.WriteActivationCycles;
            sHeatingPlate = 0;
            sIdEC = 0;
            sNbLoop = 0;
            sActivation = false;
        }

        public override byte[] BuildData()
        {
            // The plate enum is sent as its numeric value in one byte, and the flag as 1 for true
            // or 0 for false. The board reads these four bytes by position, so their order must
            // not change.
            return new List<byte>() { (byte)sHeatingPlate, sIdEC, sNbLoop, sActivation ? (byte)1 : (byte)0 }.ToArray();
        }
        public override string BuiltDataToString()
        {
            return $"{nameof(sHeatingPlate)}={sHeatingPlate}{LogDataSeparator}{nameof(sIdEC)}={sIdEC}{LogDataSeparator}{nameof(sNbLoop)}={sNbLoop}{LogDataSeparator}{nameof(sActivation)}={sActivation}";
        }
    }
}
