using CommonData.EnumTypes;
using CommonDataEnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Data to know the current phase states
    /// </summary>
    public interface IBData_02_ReadCycleState : IBoardData
    {
        /// <summary>
        /// Gets or sets the thermocycler number (1 or 2)
        /// </summary>
        ThermoID sNumThermo { get; set; }

        /// <summary>
        /// Gets or sets the thermocycler number 
        /// Note: sNumThermo and rNumThermo have the same thermocycler number
        /// </summary>
        ThermoID rNumThermo { get; set; }

        /// <summary>
        /// Number of cycles 
        /// </summary>
        byte rNumIter { get; set; }

        /// <summary>
        /// Steps where will go
        /// </summary>
        byte rIDSC { get; set; }

        /// <summary>
        /// Next step after rIDSC
        /// </summary>
        byte rIDEC { get; set; }

        /// <summary>
        /// Last steps where will go
        /// </summary>
        byte rIDSL { get; set; }

        /// <summary>
        /// Next step after rIDSL
        /// </summary>
        byte rIDEL { get; set; }

        /// <summary>
        /// True if the cycling program is activated
        /// </summary>
        bool rActivation { get; set; }

        /// <summary>
        /// True if the cycling program is terminated
        /// </summary>
        bool rEndCycle { get; set; }

        /// <summary>
        /// Gets or sets the current step index
        /// </summary>
        byte rPosCycle { get; set; }

        /// <summary>
        /// Gets or sets the number of cycles done
        /// </summary>
        byte rNbIterDone { get; set; }

        /// <summary>
        /// Gets or sets the number of cycles to do
        /// </summary>
        byte rNbIterTot { get; set; }

        /// <summary>
        /// Gets or sets if an error occurred
        /// </summary>
        bool rError { get; set; }

        /// <summary>
        /// Gets or sets the error id
        /// </summary>
        byte rIdErr { get; set; }
    }
}
