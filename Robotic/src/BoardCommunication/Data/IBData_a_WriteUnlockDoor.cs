/*
 * Board data record with a DoorStatus and a byte delay, so the delay spans 0 to 255.
 */
using CommonException.Data;
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_a_WriteUnlockDoor : Com232.IBoardData
    {
        DoorStatus sDoorState { get; set; }

        byte sDelay { get; set; }
    }
}
