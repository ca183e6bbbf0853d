/*
 * Wraps an insertion area object and simulates only IsNctHandledBySimulationGUI, which returns
 * false on the real path and true when its simulation reference applies. The Module property, the
 * parent-module delegate and the remaining insertion area queries pass straight to the wrapped
 * object.
 */
using Robotic.Loading;
using Simulation.Base;
using Simulation.Base.Interfaces;
using Simulation.Base.Helper;
using Simulation.Base.SimulationSharedObjects;
using System;
using Robotic;

namespace Simulation.Robotic.Modules
{
    /// <inheritdoc/>
	public class InsertionAreaSimulation : SimulationDecoratorBase, IInsertionArea, ISubModule
    {
        /// <summary>
        /// Set once by the constructor and read by every forwarding member.
        /// </summary>
        private IInsertionArea _insertionArea;
        private readonly ISimulationLoaderUserActions _simulationLoaderUserActions;
        /// <inheritdoc/>
        public IModuleBase Module { get => _insertionArea.Module; set => _insertionArea.Module = value; }
        /// <inheritdoc/>
        public Func<bool> IsParentModuleSimulated
        {
            // With no wrapped object the getter returns a delegate that always returns false; the
            // setter has no such fallback.
            get => _insertionArea != null ? _insertionArea.IsParentModuleSimulated : new Func<bool>(() => false);
            set => _insertionArea.IsParentModuleSimulated = value;
        }

        /// <summary>
        /// The normal constructor
        /// </summary>
        /// <param name="insertionArea">The object to be simulated</param>
        /// <param name="invoker">The invoker</param>
        public InsertionAreaSimulation(IInsertionArea insertionArea, ISimulationInvoker invoker)
            : base(invoker)
        {
            _insertionArea = insertionArea;
        }

        /// <summary>
        /// Default destructor
        /// </summary>
        ~InsertionAreaSimulation()
        {
        }

        /// <inheritdoc/>
        public bool IsNctHandledBySimulationGUI()
        {
            // The real path never queries the wrapped object: outside simulation the answer is a
            // fixed false, and only the NctHandledBySimulationGUI substitute returns true.
            Func<bool> m = () => { return false; };
            return SimulateMethod(m,
                SimulationReference.NctHandledBySimulationGUI, () => { return true; }
            );
        }

        /// <inheritdoc/>
        public bool IsInsertionAreaEmpty()
        {
            // Insertion area state queries are not simulated here and come directly from the
            // wrapped object.
            return _insertionArea.IsInsertionAreaEmpty();
        }

        /// <inheritdoc/>
        public bool IsNctInserted()
        {
            return _insertionArea.IsNctInserted();
        }

        /// <inheritdoc/>
        public bool IsNctInRetrievePositionWithFlapInside()
        {
            return _insertionArea.IsNctInRetrievePositionWithFlapInside();
        }

        /// <inheritdoc/>
        public bool IsNctInRetrievePositionWithFlapOutside()
        {
            return _insertionArea.IsNctInRetrievePositionWithFlapOutside();
        }

		/// <inheritdoc/>
		public bool IsNctInInsertionAreaWithFlapOutside()
        {
            return _insertionArea.IsNctInInsertionAreaWithFlapOutside();
        }

        /// <inheritdoc/>
        public bool IsUnknownObjectInserted()
        {
            return _insertionArea.IsUnknownObjectInserted();
        }
    }
}
