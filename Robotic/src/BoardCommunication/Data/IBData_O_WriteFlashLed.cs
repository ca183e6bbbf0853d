/*
 * Board data record with a 16-bit flash LED index, a current in mA, a pulse duration in ms, and a
 * byte sVoltage_ConvPts.
 */
using CommonData;
using CommonData.Data;
using CommonData.EnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_O_WriteFlashLed : Com232.IBoardData
    {
        ushort sFlashLedHwIndex { get; set; }
        ushort sCurrent_mA { get; set; }
        ushort sPulseDuration_ms { get; set; }
        byte sVoltage_ConvPts { get; set; }
    }
}
