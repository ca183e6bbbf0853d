using CommonData.EnumTypes;
using CommonDataEnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Define cycle step parameters
    /// </summary>
    public interface IBData_05_WriteCycleStep : IBoardData
    {
        /// <summary>
        /// Gets or sets the thermoID (0 - 1) for which step we want update
        /// Goal is to differenciate pressure pump action => if we are using for a regulation a solenoid valve 3 bar 
        /// impacting all regulation of all tanks
        /// so we need to differentiate for which tank we are driving the valve
        /// </summary>
        ThermoID sNumThermo { get; set; }

        /// <summary>
        /// Gets or sets the ID of cycle step to update
        /// </summary>
        byte sStepId { get; set; }

        /// <summary>
        /// Gets or sets the duration in s
        /// </summary>
        ushort sDuration { get; set; }

        /// <summary>
        /// Gets or sets the pressure in mbar
        /// </summary>
        ushort sPressureSetPoint { get; set; }

        /// <summary>
        ///  Gets or sets the slope of the progressive pressure in bar/s
        /// </summary>
        float sSlope { get; set; }
    }
}
