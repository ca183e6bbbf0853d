/*
 * Board data record naming a HeatingPlateID, with a byte sIdEC, a byte sNbLoop and an activation
 * flag.
 */
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_E_WriteActivationCycle : Com232.IBoardData
    {
        HeatingPlateID sHeatingPlate { get; set; }
        byte sIdEC { get; set; }
        byte sNbLoop { get; set; }
        bool sActivation { get; set; }
    }
}
