using CommonData.EnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Set pneumatic pwm
    /// </summary>
    public interface IBData_0B_WritePWM : IBoardData
    {
        /// <summary>
        /// Gets or sets the pwm value in percent
        /// </summary>
        byte sPWM { get; set; }
    }
}
