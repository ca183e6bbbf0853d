using CommonData.EnumTypes;
using Robotic.Com232;
using System.Collections.Generic;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Read solenoid state
    /// </summary>
    public interface IBData_08_ReadSolenoidValveState : IBoardData
    {
        /// <summary>
        /// Gets solenoid valve states
        /// </summary>
        List<int> rSolenoidValveStates { get; set; }
    }
}
