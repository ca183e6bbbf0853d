/*
 * Declares only its identifier and function 0x61; it adds no payload fields, so building and
 * parsing are inherited from BoardData.
 */
using CommonException.Data;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    public class BData_a_WriteTrigCamera : BoardData, IBData_a_WriteTrigCamera
    {
        public BData_a_WriteTrigCamera()
        {
            BoardDataId = "BData_a_WriteTrigCamera";
            FunctionCode = 0x61;
        }
    }
}
