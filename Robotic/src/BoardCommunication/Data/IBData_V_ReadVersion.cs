using CommonData.EnumTypes;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Read firmware version of a board (electronic card)
    /// </summary>
    public interface IBData_V_ReadVersion : Com232.IBoardData
    {
        /// <summary>
        /// Gets or sets the firmware version [3 bytes]
        /// </summary>
        string rVersion { get; set; }
    }
}
