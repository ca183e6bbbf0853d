/*
 * Board data record with six float temperature offsets, numbered PID1 to PID6, which are all set
 * together in one record.
 */
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_F_WriteTcTempOffset : Com232.IBoardData
    {
        float sOffsetTempPID1 { get; set; }
        float sOffsetTempPID2 { get; set; }
        float sOffsetTempPID3 { get; set; }
        float sOffsetTempPID4 { get; set; }
        float sOffsetTempPID5 { get; set; }
        float sOffsetTempPID6 { get; set; }
    }
}
