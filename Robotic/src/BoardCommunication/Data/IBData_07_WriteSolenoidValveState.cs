using CommonData.EnumTypes;
using Robotic.Com232;
using System.Collections.Generic;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Write solenoid state
    /// </summary>
    public interface IBData_07_WriteSolenoidValveState : IBoardData
    {
        /// <summary>
        /// Gets or sets solenoid valve states
        /// </summary>
        List<int> sSolenoidValveStates { get; set; }
    }
}
