using Robotic.BoardCommunication.Data;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Read Resistance temperature value for a particular PID
    /// </summary>
    public interface IBData_t_ReadTemperatureSetPoint : Com232.IBoardData
    {
        /// <summary>
        /// Gets or sets a value indicating which PID
        /// </summary>
        char sCodePID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating which PID
        /// </summary>
        char rCodePID { get; set; }

        /// <summary>
        /// Gets a value - Temperature of the particular PID
        /// </summary>
        float rTempPID1 { get; }
        /// <summary>
        /// Gets a value - Temperature of the particular PID
        /// </summary>
        float rTempPID2 { get; }
        /// <summary>
        /// Gets a value - Temperature of the particular PID
        /// </summary>
        float rTempPID3 { get; }
        /// <summary>
        /// Gets a value - Temperature of the particular PID
        /// </summary>
        float rTempPID4 { get; }
        /// <summary>
        /// Gets a value - Temperature of the particular PID
        /// </summary>
        float rTempPID5 { get; }
        /// <summary>
        /// Gets a value - Temperature of the particular PID
        /// </summary>
        float rTempPID6 { get; }

    }
}
