using System;
using Robotic.BoardCommunication;
using Robotic.BoardCommunication.Data;
using Robotic.Com232;
using CommonDataEnumTypes;
using CommonException.Data;

namespace Robotic.Loading
{

    /// <summary>
    /// Insertion area state, worked out from the flap and internal sensors.
    /// </summary>
    public interface IInsertionArea : ISubModule
    {
        Func<bool> IsParentModuleSimulated { get; set; } // For protection

        /// <summary>
        /// True when a simulation interface drives the insert.
        /// </summary>
        bool IsNctHandledBySimulationGUI();

        //InsertionArea sensors methods
        bool IsInsertionAreaEmpty(); // Flap sensor false
        bool IsNctInserted(); // Flap sensor true
        /// <summary>
        /// The next three checks tell apart where the insert sits and whether the flap is inside or
        /// outside.
        /// </summary>
        bool IsNctInRetrievePositionWithFlapInside();
        bool IsNctInRetrievePositionWithFlapOutside();
        bool IsNctInInsertionAreaWithFlapOutside();
        bool IsUnknownObjectInserted(); // Internal sensor true
    }
}
