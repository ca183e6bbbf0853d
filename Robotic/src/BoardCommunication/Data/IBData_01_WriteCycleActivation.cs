using CommonData.EnumTypes;
using CommonDataEnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Define activation phase properties
    /// </summary>
    public interface IBData_01_WriteCycleActivation : IBoardData
    {
        /// <summary>
        /// Thermocyler (1 or 2)
        /// </summary>
        ThermoID sNumThermo { get; set; }

        /// <summary>
        /// number of cycles 
        /// </summary>
        byte sNumIter { get; set; }

        /// <summary>
        /// id steps where we must go
        /// </summary>
        byte sIDSC { get; set; }

        /// <summary>
        /// id next step after sIDSC
        /// </summary>
        byte sIDEC { get; set; }

        /// <summary>
        /// id last steps where we must go
        /// </summary>
        byte sIDSL { get; set; }

        /// <summary>
        /// id next step after sIDSL
        /// </summary>
        byte sIDEL { get; set; }

        /// <summary>
        /// if the phase has to be activated on next reset
        /// </summary>
        bool sActivation { get; set; }
    }
}
