using CommonData.Interfaces;

using CommonDataEnumTypes;

using DalFacade.Library.Interfaces;

using ErrorManager.Core.Handler;

using FeaturesManagement;

using Supervision.Management.ETA;
using Supervision.Management.Managers;

namespace Supervision.Management.WorkActions
{
    /// <summary>
    /// Class BeginUnloadThermocycler
    /// </summary>
    /// <seealso cref="WorkActionBase" />
    public class BeginUnloadThermocycler : WorkActionBase
    {
        private readonly ILocationManager _locationManager;

        private readonly IFeaturesManager _featuresManager;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override WorkActionName Name { get; } = WorkActionName.BeginUnloadThermocycler;

        /// <summary>
        /// Initializes a new instance of the <see cref="BeginUnloadThermocycler" /> class.
        /// </summary>
        /// <param name="errorManager">The error manager.</param>
        /// <param name="dalSupervisionFacade">The dal supervision facade.</param>
        /// <param name="manufacturingOrderDatasManager">The manufacturing order datas manager.</param>
        /// <param name="estimTimeManager">The estimate time manager.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="featuresManager">The features manager.</param>
        public BeginUnloadThermocycler(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderDatasManager manufacturingOrderDatasManager, IEstimTimeManager estimTimeManager, ILocationManager locationManager, IFeaturesManager featuresManager) : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
        {
            _locationManager = locationManager;
            _featuresManager = featuresManager;
        }

        /// <summary>
        /// Executes the manufacturing order.
        /// </summary>
        /// <param name="manufacturingOrder">The manufacturing order.</param>
        /// <returns>ManufacturingOrderEndingState.</returns>
        public override ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
        {
            System.Diagnostics.Trace.TraceInformation($"Execute {Name}", $"manufacturingOrder={manufacturingOrder}", "Datas=" + _manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder));
            var timeRef = _estimTimeManager.TimeRef();

            long? nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
            // The ThermocyclingUnload start is recorded on every run, with no check of chip
            // states.
            _estimTimeManager.UpdateNctChipsStepRealTimeStart(nctId, TaskStep.ThermocyclingUnload);

            _estimTimeManager.TraceWorkActionEnd($"{Name}", timeRef, $"NctId={nctId}");
            System.Diagnostics.Trace.TraceInformation($"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
            return ManufacturingOrderEndingState.Success;
        }

        /// <summary>
        /// Prerequisites the specified manufacturing order.
        /// </summary>
        /// <param name="manufacturingOrder">The manufacturing order.</param>
        /// <returns><c>true</c> if [prerequisite] [the specified manufacturing order]; otherwise, <c>false</c>.</returns>
        public override bool Prerequisite(IManufacturingOrder manufacturingOrder)
        {
            ThermoID? thermoId = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder);
            long? nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);

            // The working tray is a shared booking: another NCT holding it blocks this action, and
            // a free tray passes.
            long? theBookedWorkingTray = _locationManager.GetBookedWorkingTray();
            if (theBookedWorkingTray != nctId && _locationManager.GetBookedWorkingTray().HasValue)
            {
                return false;
            }

            // A missing thermocycler id fails the prerequisite before its feature is looked up.
            if (!thermoId.HasValue || !(_featuresManager.FeatureIsAvailable(thermoId.Value == ThermoID.TC1 ? Features.Thermo1 : Features.Thermo2)))
            {
                return false;
            }

            // The tray is booked before the final return, so a prerequisite that succeeds also
            // claims the tray for this NCT.
            _locationManager.BookWorkingTray((long)nctId);
            return thermoId.HasValue;
        }
    }
}
