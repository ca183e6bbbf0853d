/*
 * Board data record with float maximum, minimum and tolerance temperatures and two 16-bit times,
 * one for stabilization and one for maximum error.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_P_WriteParameters : Com232.IBoardData
    {
        float sMaxTemperature { get; set; }
        float sMinTemperature { get; set; }
        float sRegulationTolerance { get; set; }
        ushort sStabilizationTime { get; set; }
        ushort sMaxTimeError { get; set; }
    }
}
