/*
 * Record of a robotic fault, with its error code and the method and module where it arose.
 */
using CommonException;
using CommonException.Data;

namespace CommonData.Data
{
    public class RoboticFault
    {
        public ErrorCodes ErrorCode { get; set; }
        public string AbnormalSituationCode { get; set; }
        public string MethodName { get; set; }
        public string ModuleName { get; set; }

        public override string ToString()
        {
            // Prints the error code as eight hex digits, so value 255 appears as 0x000000FF.
            return $"{AbnormalSituationCode} / 0x{(uint)ErrorCode:X8}";
        }
    }
}
