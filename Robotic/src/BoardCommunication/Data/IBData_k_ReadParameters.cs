/*
 * Board data record with a char PID number and three floats, rKp, rKi and rKd.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_k_ReadParameters : Com232.IBoardData
    {
        char sPIDNumber { get; set; }
        float rKp { get; set; }
        float rKi { get; set; }
        float rKd { get; set; }
    }
}
