/*
 * Board data record with float heatsink and board temperatures, the lid lock and unlock statuses,
 * and a 16-bit fan speed.
 */
using CommonException.Data;
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_s_ReadOtherDatas : Com232.IBoardData
    {
        float rHeatsinkTemperature { get; set; }
        float rBoardTemperature { get; set; }
        LidLockStatus rLidLocked { get; set; }
        LidUnlockStatus rLidUnlocked { get; set; }
        ushort rFanSpeed {get; set;}
    }
}
