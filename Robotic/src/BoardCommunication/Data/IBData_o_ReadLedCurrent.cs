/*
 * Board data record with a byte position, a 16-bit rNbMes count and a ushort array rData.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_o_ReadLedCurrent : Com232.IBoardData
    {
        byte sPosition { get; set; }
        ushort rNbMes { get; set; }
        ushort[] rData { get; set; }
    }
}
