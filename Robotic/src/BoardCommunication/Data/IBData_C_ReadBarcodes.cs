/*
 * Board data record holding an array of barcode strings and an int array of sizes.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_C_ReadBarcodes : Com232.IBoardData
    {
        string[] rBarCode { get; set; }
        int[] rBarCodeSize { get; set; }
    }
}
