/*
 * Board data record carrying one 16-bit maximum operation time, so the value spans 0 to 65535.
 */
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_13_WriteMaxOperationPump : Com232.IBoardData
    {
        ushort sMaxOperationTime { get; set; }
    }
}
