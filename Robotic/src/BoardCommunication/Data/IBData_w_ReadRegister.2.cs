/*
 * Names an axis, a MotorDriverL6470_Registers register reference and its 16-bit size, and holds
 * the 32-bit unsigned register value.
 */
using CommonException.Data;
using CommonData;
using CommonData.EnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_w_ReadRegister : Com232.IBoardData
    {
        ushort sAxis { get; set; }

        MotorDriverL6470_Registers.RegisterRef sRegisterNum { get; set; }
        ushort sRegisterSize { get; set; }
        uint rRegisterValue { get; set; }
    }
}
