using CommonData.EnumTypes;
using Robotic.Com232;
using System.Collections.Generic;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Get all pressures and states
    /// </summary>
    public interface IBData_10_ReadPressures : IBoardData
    {
        /// <summary>
        /// Gets or sets thermo error for each thermocycler
        /// if True => regulation issue ? pressure drop ? highest allowed pressure exceed ?
        /// </summary>
        List<bool> rThermoError { get; set; }

        /// <summary>
        /// Gets or sets thermo regulation activation for each thermocycler
        /// </summary>
        List<bool> rThermoRegulActiv { get; set; }

        /// <summary>
        /// Gets or sets tank regulation activation
        /// </summary>
        bool rTankRegulActiv { get; set; }

        /// <summary>
        /// Gets or sets thermo regulated for each thermocycler
        /// True when the regulation is in the hysteresis
        /// </summary>
        List<bool> rThermoRegulated { get; set; }

        /// <summary>
        /// Gets or sets tank regulated
        /// True when the regulation is in the hysteresis
        /// </summary>
        bool rTankRegulated { get; set; }

        /// <summary>
        /// Gets or sets the tank pressure
        /// </summary>
        float rPressureTank { get; set; }

        /// <summary>
        /// Gets or sets the thermo pressure for each thermocycler
        /// </summary>
        List<float> rPressureThermo { get; set; }

        /// <summary>
        /// Gets or sets if a pump operation is timed out
        /// </summary>
        bool rPumpOperationTimeout { get; set; }
    }
}
