/*
 * Board data record pairing a char PID code with a float temperature.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_T_WriteTemperatureSetPoint : Com232.IBoardData
    {
        char sCodePID { get; set; }
        float sTemperature { get; set; }
    }
}
