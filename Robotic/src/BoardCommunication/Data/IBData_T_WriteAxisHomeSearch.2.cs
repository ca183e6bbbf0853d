/*
 * Board data record with a 16-bit axis, an unsigned speed, and signed values for maximum
 * amplitude, release amplitude and initial position, so those three values may be negative.
 */
using CommonException.Data;
using CommonData;
using CommonData.EnumTypes;
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_T_WriteAxisHomeSearch : Com232.IBoardData
    {
        ushort sAxis { get; set; }

        uint sSpeed { get; set; }
        int sMaxAmplitude { get; set; }
        int sReleaseAmplitude { get; set; }
        int sInitialPos { get; set; }
    }
}
