using CommonData.EnumTypes;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Write a content in a L6470 register in a motor driver
    /// </summary>
    public interface IBData_W_WriteRegister : Com232.IBoardData
    {
        /// <summary>
        /// Gets or sets the axis to write register
        /// </summary>
        ushort sAxis { get; set; }

        /// <summary>
        /// Gets or sets the register reference
        /// </summary>
        MotorDriverL6470_Registers.RegisterRef sRegisterNum { get; set; }

        /// <summary>
        /// Gets or sets the size of the register
        /// </summary>
        ushort sRegisterSize { get; set; }

        /// <summary>
        /// Gets or sets the register value
        /// </summary>
        uint sRegisterValue { get; set; }
    }
}
