/*
 * Builds the request that sets the white LED state; the payload is the sLedState byte as given,
 * with no check on its value.
 */
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    public class BData_b_WriteWhiteLed : BoardData, IBData_b_WriteWhiteLed
    {
        public byte sLedState { get; set; }

        public BData_b_WriteWhiteLed() : base()
        {
            BoardDataId = nameof(BData_b_WriteWhiteLed);
            FunctionCode = (byte)ReadWriteFunctionCode.WriteLedState;
            // Defaults to 0, so an unset request sends a zero state byte.
            sLedState = 0;
        }

        public override byte[] BuildData()
        {
            return new List<byte>() { sLedState }.ToArray();
        }

        public override string BuiltDataToString()
        {
            return $"{nameof(sLedState)}={sLedState}";
        }
    }
}
