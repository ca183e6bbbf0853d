using Robotic.BoardCommunication.Data;


namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Write axis home search sequence
    /// </summary>
    public interface IBData_T_WriteAxisHomeSearch : Com232.IBoardData
    {
        /// <summary>
        /// Gets or sets a value indicating which axis
        /// </summary>
        ushort sAxis { get; set; }
        /// <summary>
        /// Gets or sets a value defining the speed in the Step/s unit.
        /// </summary>
        uint sSpeed { get; set; }
        /// <summary>
        /// Gets or sets a value - It’s the distance max allowed for the HomeSearch.
        /// </summary>
        int sMaxAmplitude { get; set; }
        /// <summary>
        /// Gets or sets a value - It’s the released distance from the HomeSensor.
        /// </summary>
        int sReleaseAmplitude { get; set; }
        /// <summary>
        /// Gets or sets a value - Absolute position of motor after HomeSearch
        /// </summary>
        int sInitialPos { get; set; }

    }
}
