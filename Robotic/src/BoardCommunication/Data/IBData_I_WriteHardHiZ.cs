/*
 * Board data record carrying only a 16-bit axis number.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_I_WriteHardHiZ : Com232.IBoardData
    {
        ushort sAxis { get; set; }
    }
}
