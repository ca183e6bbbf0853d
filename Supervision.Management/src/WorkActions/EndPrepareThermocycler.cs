using System.Diagnostics;

using CommonData.Interfaces;

using CommonDataEnumTypes;

using DalFacade.Library.Interfaces;

using ErrorManager.Core.Handler;

using Supervision.Management.ETA;
using Supervision.Management.Managers;
using Supervision.Management.RequestAction;

namespace Supervision.Management.WorkActions
{
    /// <summary>
    /// Class EndPrepareThermocycler
    /// </summary>
    public class EndPrepareThermocycler : WorkActionBase
    {
        private readonly IPriorityManager _priorityManager;

        private readonly IManufacturingOrderGenerator _manufacturingOrderGenerator;

        private readonly ILocationManager _locationManager;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override WorkActionName Name { get; } = WorkActionName.EndPrepareThermocycler;

        /// <summary>
        /// Initializes a new instance of the <see cref="EndPrepareThermocycler" /> class.
        /// </summary>
        /// <param name="errorManager">The error manager.</param>
        /// <param name="manufacturingOrderGenerator">The manufacturing order generator.</param>
        /// <param name="manufacturingOrderDatasManager">The manufacturing order datas manager.</param>
        /// <param name="dalSupervisionFacade">The dal supervision facade.</param>
        /// <param name="priorityManager">The priority manager.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="estimTimeManager">The estimate time manager.</param>
        public EndPrepareThermocycler(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderGenerator manufacturingOrderGenerator, IEstimTimeManager estimTimeManager, IPriorityManager priorityManager, ILocationManager locationManager, IManufacturingOrderDatasManager manufacturingOrderDatasManager) : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
        {
            _priorityManager = priorityManager;
            _manufacturingOrderGenerator = manufacturingOrderGenerator;
            _locationManager = locationManager;
            _estimTimeManager = estimTimeManager;
        }
        
        /// <summary>
        /// Executes the manufacturing order.
        /// </summary>
        /// <param name="manufacturingOrder">The manufacturing order.</param>
        /// <returns>ManufacturingOrderEndingState.</returns>
        public override ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
        {
            Trace.TraceInformation($"Execute {Name}", $"manufacturingOrder={manufacturingOrder}", "Datas=" + _manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder));

            var timeRef = _estimTimeManager.TimeRef();

            ThermoID? thermoId = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder);
            long? nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);

            // plan the Load Chips
            var startLoadChipToThermocycler = new StartLoadChipToThermocycler(_manufacturingOrderGenerator);
            // Both ids must be present; .Value and the cast throw otherwise. The load request is
            // queued under this same manufacturing order.
            startLoadChipToThermocycler.Request(thermoId.Value, (long)nctId, manufacturingOrder);

            // Rescheduling runs after the load request is posted, so the priority manager can pick
            // it up.
            _priorityManager.DetermineNextRequestAction();

            _estimTimeManager.TraceWorkActionEnd($"{Name}", timeRef, $"ThermocyclerId={thermoId}");
            Trace.TraceInformation($"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
            return ManufacturingOrderEndingState.Success;
        }
    }
}
