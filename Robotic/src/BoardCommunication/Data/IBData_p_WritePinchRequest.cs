/*
 * Board data record carrying one PinchRequest value.
 */
using CommonException.Data;
using CommonDataEnumTypes;

namespace Robotic.BoardCommunication.Data
{
    public interface IBData_p_WritePinchRequest : Com232.IBoardData
    {
        PinchRequest sPinchState { get; set; }
    }
}
