using CommonData.EnumTypes;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Read content of a L6470 register in a motor driver
    /// </summary>
    public interface IBData_w_ReadRegister : Com232.IBoardData
    {
        /// <summary>
        /// Gets or sets the axis to read register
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
        uint rRegisterValue { get; set; }
    }
}
