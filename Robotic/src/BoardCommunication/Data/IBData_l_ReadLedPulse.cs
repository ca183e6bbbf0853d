/*
 * Board data record with a byte LED mask, an int LED ID, a 16-bit sample count, and int average,
 * minimum and maximum currents in mA.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_l_ReadLedPulse : Com232.IBoardData
    {
        byte rSelectedLedMask { get; set; }
        
        int rHwLedIdUsed {  get; set; }

        ushort rSampleCount { get; set; }
        int rAverageCurrent_mA { get; set; }
        int rMinCurrent_mA { get; set; }
        int rMaxCurrent_mA { get; set; }
    }
}
