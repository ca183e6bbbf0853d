using CommonData.EnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// set pressure limits 
    /// </summary>
    public interface IBData_0C_WritePressureLimits : IBoardData
    {
        /// <summary>
        /// Gets or sets limit of pneumatic tank pressure
        /// </summary>
        ushort sPressureTankMax { get; set; }

        /// <summary>
        /// Gets or sets limit of pneumatic thermo pressure
        /// </summary>
        ushort sPressureThermoMax { get; set; }
    }
}
