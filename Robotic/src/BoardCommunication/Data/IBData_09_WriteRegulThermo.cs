using CommonData.EnumTypes;
using CommonDataEnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Set pneumatic thermoX pressure
    /// </summary>
    public interface IBData_09_WriteRegulThermo : IBoardData
    {
        /// <summary>
        /// Gets or sets the thermocycler ID
        /// If match with the thermoX number id we are going to regulate the thermoX 
        /// else the thermoX is mean to follow the tank X and so we don't need to regulate the thermoX since we did not handle the Tank X
        /// </summary>
        ThermoID sNumThermo { get; set; }

        /// <summary>
        /// Gets or sets if the regulation is activated
        /// </summary>
        bool sActivation { get; set; }

        /// <summary>
        /// Gets or sets the pressure in mbar
        /// </summary>
        ushort sPressureSetPoint { get; set; }

        /// <summary>
        /// Gets or sets the pressure slope in bar/S
        /// </summary>
        float sPressureSlope { get; set; }
    }
}
