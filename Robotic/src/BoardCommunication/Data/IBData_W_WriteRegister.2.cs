/*
 * Names an axis, a MotorDriverL6470_Registers register reference, and the register size as 16
 * bits, and carries a 32-bit unsigned value to write.
 */
using CommonException.Data;
using CommonData;
using CommonData.EnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_W_WriteRegister : Com232.IBoardData
    {
        ushort sAxis { get; set; }

        MotorDriverL6470_Registers.RegisterRef sRegisterNum { get; set; }
        ushort sRegisterSize { get; set; }
        uint sRegisterValue { get; set; }
    }
}
