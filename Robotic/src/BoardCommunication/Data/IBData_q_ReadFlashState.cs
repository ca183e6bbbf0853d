/*
 * Board data record holding a single flag, rFlashRunning.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_q_ReadFlashState : Com232.IBoardData
    {
        bool rFlashRunning { get; set; }
    }
}
