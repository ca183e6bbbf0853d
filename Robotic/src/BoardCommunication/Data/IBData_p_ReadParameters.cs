/*
 * Board data record with float maximum, minimum and tolerance temperatures and two 16-bit
 * durations, one for stability and one for maximum error.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_p_ReadParameters : Com232.IBoardData
    {
        float rMaxTemperature { get; set; }
        float rMinTemperature { get; set; }
        float rTolTemperature { get; set; }
        ushort rStabilityDuration { get; set; }
        ushort rMaxErrorDuration { get; set; }
    }
}
