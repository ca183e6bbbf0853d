/*
 * Board data record holding two float temperatures, one in and one out.
 */
namespace Robotic.BoardCommunication.Data
{
    public interface IBData_A_ReadInOutTemperatures : Com232.IBoardData
    {
        float rInTemperature { get; set; }
        float rOutTemperature { get; set; }
    }
}
