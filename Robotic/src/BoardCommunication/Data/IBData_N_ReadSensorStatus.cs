/*
 * Board data record with three bool sensor states and a DoorStatus value for the door sensor.
 */
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_N_ReadSensorStatus : Com232.IBoardData
    {
        bool rExternalSensor { get; set; }
        bool rInternalSensor { get; set; }
        bool rFlapSensor { get; set; }
        DoorStatus rDoorSensor { get; set; }
    }
}
