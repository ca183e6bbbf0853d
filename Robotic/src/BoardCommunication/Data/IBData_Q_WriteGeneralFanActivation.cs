/*
 * Board data record carrying a single fan activation flag.
 */
using CommonException.Data;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_Q_WriteGeneralFanActivation : Com232.IBoardData
    {
        bool sActivation {get;set;}
    }
}
