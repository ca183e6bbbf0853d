/*
 * Takes a 16-bit axis number and holds that axis's signed step and encoder positions.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_P_ReadAxisPosition : Com232.IBoardData
    {
        ushort sAxis { get; set; }
        int rPositionStep { get; set; }
        int rPositionEncoder { get; set; }
    }
}
