/*
 * Board data record holding one LED state as a byte, not a bool.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_b_WriteWhiteLed : Com232.IBoardData
    {
        byte sLedState { get; set; }
    }
}
