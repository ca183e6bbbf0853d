/*
 * Board data record with a char PID number and three floats, sKp, sKi and sKd.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_K_WriteParameters : Com232.IBoardData
    {
        char sPIDNumber { get; set; }
        float sKp { get; set; }
        float sKi { get; set; }
        float sKd { get; set; }
    }
}
