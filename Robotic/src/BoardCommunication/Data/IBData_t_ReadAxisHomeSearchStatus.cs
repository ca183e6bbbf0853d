using Robotic.BoardCommunication.Data;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Read status of the axis home search sequence
    /// </summary>
    public interface  IBData_t_ReadAxisHomeSearchStatus : Com232.IBoardData
    {
        /// <summary>
        /// Gets or sets a value indicating which axis
        /// </summary>
        ushort sAxis { get; set; }
        
        /// <summary>
        /// Gets or sets a value - Status of the home search sequence
        /// </summary>
        int rAxisHomeSearchStatus { get; set; }

    }
}
