using CommonData.EnumTypes;
using CommonDataEnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Get pneumatic thermoX pressure
    /// </summary>
    public interface IBData_0A_ReadRegulThermo : IBoardData
    {
        /// <summary>
        /// Gets or sets the thermocycler ID
        /// Note: sNumThermo and rNumThermo have the same thermocycler number
        /// </summary>
        ThermoID sNumThermo { get; set; }

        /// <summary>
        /// Gets or sets the thermocycler ID
        /// Note: sNumThermo and rNumThermo have the same thermocycler number
        /// </summary>
        ThermoID rNumThermo { get; set; }

        /// <summary>
        /// Gets or sets if the regulation is activated
        /// </summary>
        bool rActiv { get; set; }

        /// <summary>
        /// Gets or sets the pressure in mbar
        /// </summary>
        uint rPressureSetPoint { get; set; }

        /// <summary>
        /// the pressure slope in bar/S
        /// </summary>
        float rPressureSlope { get; set; }
    }
}
