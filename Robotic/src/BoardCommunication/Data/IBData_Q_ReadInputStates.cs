/*
 * Board data record with one PinchStatus value and two LidStatus values, one per lid.
 */
using CommonException.Data;
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_Q_ReadInputStates : Com232.IBoardData
    {
        PinchStatus rPinchState { get; set; }
        LidStatus rLid1State { get; set; }
        LidStatus rLid2State { get; set; }
    }
}
