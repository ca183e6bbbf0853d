/*
 * Board data record that carries only a 16-bit axis number.
 */
using CommonException.Data;
using CommonData;
using CommonData.EnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_D_WriteAxisDriverDefaultParameters : Com232.IBoardData
    {
        ushort sAxis { get; set; }
    }
}
