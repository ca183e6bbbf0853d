/*
 * Decodes the board's answer to the read-barcodes request into three barcode strings and their
 * lengths. The answer starts with three size bytes, followed by the barcode bytes packed back to
 * back in the same order. ParseData fills both arrays, and ParsedDataToString formats them for
 * logging.
 */
using CommonException.Data;
using Robotic.Com232;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_C_ReadBarcodes : BoardData, IBData_C_ReadBarcodes
    {
        public string[] rBarCode { get; set; }
        public int[] rBarCodeSize { get; set; }

        /// <summary>
        /// Both arrays always hold three slots, one for each of the three size bytes read from the
        /// answer.
        /// </summary>
        public BData_C_ReadBarcodes() : base()
        {
            BoardDataId = nameof(BData_C_ReadBarcodes);
            FunctionCode = (byte)ReadWriteFunctionCode.ReadBarcodes;
            rBarCode = new string[3];
            rBarCodeSize = new int[3];
        }

        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            ErrorCodesBoardDriverIndex error = ErrorCodesBoardDriverIndex.NoError;
            base.ParseData(dataArray);

            if (dataArray.Length >= 3)
            {
                for (int i = 0; i < 3; i++)
                {
                    rBarCodeSize[i] = dataArray[i];
                }
                int index = 3;
                // Each barcode starts where the previous one ended: sizes 2, 3 and 0 put BC1 at
                // bytes 3–4 and BC2 at bytes 5–7, and give BC3 zero bytes from index 8.
                for (int i = 0; i < 3; i++)
                {
                    rBarCode[i] = Conversions.ByteArrayToString(dataArray.Skip(index).ToArray(), rBarCodeSize[i]);
                    index += rBarCodeSize[i];
                }
            }
            else
            {
                error = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }
            return error;
        }
        public override string ParsedDataToString()
        {
            return $"BC1={rBarCode[0]}{LogDataSeparator}Size1={rBarCodeSize[0]}{LogDataSeparator}BC2={rBarCode[1]}{LogDataSeparator}Size2={rBarCodeSize[1]}{LogDataSeparator}BC3={rBarCode[2]}{LogDataSeparator}Size3={rBarCodeSize[2]}";
        }
    }
}
