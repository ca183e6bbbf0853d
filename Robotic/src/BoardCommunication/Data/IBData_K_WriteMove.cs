/*
 * Board data record with a signed 32-bit step position, a byte direction and a 16-bit axis number.
 */
using CommonException.Data;
using CommonData;
using CommonData.EnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_K_WriteMove : Com232.IBoardData
    {
        
        int sPositionStep { get; set; }
        byte sDirection { get; set; }
        ushort sAxis { get; set; }
    }
}
