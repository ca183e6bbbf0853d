/*
 * Board data record with a 16-bit axis number and a signed step position.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_g_WriteAxisGoto : Com232.IBoardData
    {
        ushort sAxis { get; set; }

        int sPositionStep { get; set; }
    }
}
