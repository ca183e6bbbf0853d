/*
 * Board data record for one loop of a HeatingPlateID, made of a byte loop ID, a byte sNbIter, and
 * the byte step IDs where the loop starts and ends.
 */
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_I_WriteCycleLoop : Com232.IBoardData
    {
        HeatingPlateID sHeatingPlate { get; set; }
        byte sIdLoop { get; set; }
        byte sNbIter { get; set; }
        byte sIdStartLoop { get; set; }
        byte sIdEndLoop { get; set; }
    }
}
