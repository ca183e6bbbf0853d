/*
 * Board data record with a char PID code, a second code rCodePID, and six float temperatures
 * numbered PID1 to PID6.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_t_ReadTemperatureSetPoint : Com232.IBoardData
    {
        char sCodePID { get; set; }

        char rCodePID { get; set; }
        /// <summary>
        /// These six temperatures are get-only in this interface, so only the implementing type can
        /// set them.
        /// </summary>
        float rTempPID1 { get; }
        float rTempPID2 { get; }
        float rTempPID3 { get; }
        float rTempPID4 { get; }
        float rTempPID5 { get; }
        float rTempPID6 { get; }
    }
}
