/*
 * Identifies the barcode-activation request by its id and function code; it adds no payload fields
 * of its own.
 */
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    public class BData_c_WriteBarcodeActivation : BoardData, IBData_c_WriteActivationBarcode
    {
        public BData_c_WriteBarcodeActivation()
        {
            BoardDataId = nameof(BData_c_WriteBarcodeActivation);
            FunctionCode = (byte)ReadWriteFunctionCode.WriteActivationBarcode;
        }
    }
}
