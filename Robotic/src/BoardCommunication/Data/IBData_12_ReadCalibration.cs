/*
 * Board data record with two thermo IDs, sNumThermo and rNumThermo, plus a float ADC slope and
 * offset and a 16-bit DAC value.
 */
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_12_ReadCalibration : Com232.IBoardData
    {
        ThermoID sNumThermo { get; set; }
        ThermoID rNumThermo { get; set; }
        float rSlopeADC { get; set; }
        float rOffsetADC { get; set; }
        ushort rDAC10V { get; set; }
    }
}
