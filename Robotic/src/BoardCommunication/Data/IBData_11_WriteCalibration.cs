/*
 * Groups a thermo ID, a float ADC slope and offset, and a 16-bit DAC value into one board data
 * record.
 */
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_11_WriteCalibration : Com232.IBoardData
    {
        ThermoID sNumThermo { get; set; }
        float sSlopeADC { get; set; }
        float sOffsetADC { get; set; }
        ushort sDAC10V { get; set; }
    }
}
