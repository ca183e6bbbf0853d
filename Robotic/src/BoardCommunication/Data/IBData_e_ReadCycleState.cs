/*
 * Board data record with two plate IDs, sHeatingPlate and rHeatingPlate, plus cycle-ended,
 * activation and error flags, a byte position, a byte error ID and a 16-bit step count.
 */
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_e_ReadCycleState : Com232.IBoardData
    {
        HeatingPlateID sHeatingPlate { get; set; }

        HeatingPlateID rHeatingPlate { get; set; }
        bool rIsCycleEnded { get; set; }
        bool rActivation { get; set; }
        byte rCurrentCyclePos { get; set; }
        bool rErrorHeatingPlate { get; set; }
        byte rIdError { get; set; }
        ushort rStepsSinceStart { get; set; }
    }
}
