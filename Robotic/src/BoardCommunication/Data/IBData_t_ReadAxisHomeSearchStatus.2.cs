/*
 * Board data record with a 16-bit axis number and an int home search status.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_t_ReadAxisHomeSearchStatus : Com232.IBoardData
    {
        ushort sAxis { get; set; }
        int rAxisHomeSearchStatus { get; set; }
    }
}
