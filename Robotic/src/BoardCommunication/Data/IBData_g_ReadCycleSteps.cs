/*
 * Board data record keyed by a HeatingPlateID and a byte step, holding lists of arrays of
 * durations, temperatures and slopes, none of whose lengths are fixed here.
 */
using CommonDataEnumTypes;
using System.Collections.Generic;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_g_ReadCycleSteps : Com232.IBoardData
    {
        HeatingPlateID sHeatingPlate { get; set; }
        byte sStep { get; set; }
        List<ushort[]> rDurations { get; set; }
        List<float[]> rTemps { get; set; }
        List<float[]> rSlopes { get; set; }
    }
}
