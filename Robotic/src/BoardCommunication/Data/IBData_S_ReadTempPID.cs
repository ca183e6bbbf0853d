/*
 * Board data record with a char code, sCodePID, a second code, rCodePID, and four groups of six
 * values numbered PID1 to PID6: regulated flags, byte errors, float temperatures and 16-bit PWM
 * values. The same number in every group refers to the same PID. Adding a seventh PID therefore
 * means adding one property to each of the four groups.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_S_ReadTempPID : Com232.IBoardData
    {
        char sCodePID { get; set; }

        char rCodePID { get; set; }

        bool rIsRegulatedPID1 { get; set; }
        bool rIsRegulatedPID2 { get; set; }
        bool rIsRegulatedPID3 { get; set; }
        bool rIsRegulatedPID4 { get; set; }
        bool rIsRegulatedPID5 { get; set; }
        bool rIsRegulatedPID6 { get; set; }

        byte rErrorPID1 { get; set; }
        byte rErrorPID2 { get; set; }
        byte rErrorPID3 { get; set; }
        byte rErrorPID4 { get; set; }
        byte rErrorPID5 { get; set; }
        byte rErrorPID6 { get; set; }

        float rTempPID1 { get; set; }
        float rTempPID2 { get; set; }
        float rTempPID3 { get; set; }
        float rTempPID4 { get; set; }
        float rTempPID5 { get; set; }
        float rTempPID6 { get; set; }

        ushort rPwmPID1 { get; set; }
        ushort rPwmPID2 { get; set; }
        ushort rPwmPID3 { get; set; }
        ushort rPwmPID4 { get; set; }
        ushort rPwmPID5 { get; set; }
        ushort rPwmPID6 { get; set; }
    }
}
