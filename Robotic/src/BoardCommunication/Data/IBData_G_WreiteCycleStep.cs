/*
 * Board data record for one step of a HeatingPlateID, made of a byte step ID, a 16-bit duration,
 * and a float temperature and slope.
 */
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_G_WreiteCycleStep : Com232.IBoardData
    {
        HeatingPlateID sHeatingPlate { get; set; }
        byte sIdStep { get; set; }
        ushort sDuration { get; set; }
        float sTempHP { get; set; }
        float sSlopeHP { get; set; }
    }
}
