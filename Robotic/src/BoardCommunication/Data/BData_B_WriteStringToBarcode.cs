/*
 * Builds the payload of function 0x42 from a barcode index byte followed by the text to write.
 */
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;
using System.Text;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_B_WriteStringToBarcode : BoardData, IBData_B_WriteStringToBarcode
    {
        public byte sBarcodeIdx { get; set; }
        public string sStrToWrite { get; set; }

        public BData_B_WriteStringToBarcode()
        {
            BoardDataId = "BData_B_WriteStringToBarcode";
            FunctionCode = 0x42;

            sBarcodeIdx = 0;
            sStrToWrite = "";
        }

        public override byte[] BuildData()
        {
            List<byte> _dataByteList = new List<byte> { sBarcodeIdx };
            // Encoding.ASCII replaces characters outside 0 to 127 with '?'. There is no length
            // byte or terminator, so the text length is only the payload length minus one. An
            // empty string sends the index byte alone, and a null string throws.
            _dataByteList.AddRange(Encoding.ASCII.GetBytes(sStrToWrite));
            return _dataByteList.ToArray();
        }

        public override string BuiltDataToString()
            => $"{nameof(sBarcodeIdx)}={sBarcodeIdx}{LogDataSeparator}{nameof(sStrToWrite)}={sStrToWrite}";
    }
}
