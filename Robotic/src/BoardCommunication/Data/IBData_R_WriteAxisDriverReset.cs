/*
 * Board data record carrying only a 16-bit axis number.
 */
using CommonException.Data;
using CommonData.EnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_R_WriteAxisDriverReset : Com232.IBoardData
    {
        ushort sAxis { get; set; }
    }
}
