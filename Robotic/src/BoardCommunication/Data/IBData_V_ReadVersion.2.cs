/*
 * Board data record holding one version string.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_V_ReadVersion : Com232.IBoardData
    {
        string rVersion { get; set; }
    }
}
