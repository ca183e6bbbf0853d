/*
 * Board data record pairing a byte barcode index with the string to write.
 */
using CommonException.Data;
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_B_WriteStringToBarcode : Com232.IBoardData
    {
        byte sBarcodeIdx { get;set;}
        string sStrToWrite { get; set; }
    }
}
