using Robotic.BoardCommunication.Data;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Write Temperature Set Point for a Thermo-resistance PID
    /// </summary>
    public interface IBData_T_WriteTemperatureSetPoint : Com232.IBoardData
    {
        #region Variables
        /// <summary>
        /// Variable that defines the PID - 0 is all PIDs
        /// </summary>
        char sCodePID { get; set; }
        /// <summary>
        /// Variable that defines the Temperature Set Point
        /// </summary>
        float sTemperature { get; set; }

        #endregion
    }
}
