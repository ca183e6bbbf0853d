/*
 * Advances the chips of one NCT at the start of thermocycler preparation.
 * ExecuteManufacturingOrder reads the NCT id from the order data and walks the NCT's chips through
 * the location manager. Chips whose next action is loading move to WaitForThermocycling, and chips
 * due for unloading move to Thermocycled; all of them must share one job. When any chip moved
 * toward loading, the real start of the ThermocyclingLoad step is recorded. Prerequisite admits
 * the order only when the NCT has the order's thermocycler booked.
 */
using System.Diagnostics;

using CommonData.Interfaces;

using CommonDataEnumTypes;

using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;

using ErrorManager.Core.Handler;

using Supervision.Management.ETA;
using Supervision.Management.Managers;

namespace Supervision.Management.WorkActions
{
    /// <summary>
    /// Class BeginPrepareThermocycler
    /// </summary>
    public class BeginPrepareThermocycler : WorkActionBase
    {
        /// <summary>
        /// The location manager
        /// </summary>
        private ILocationManager _locationManager;

        /// <summary>
        /// The manufacturing order generator
        /// </summary>
        private IManufacturingOrderGenerator _manufacturingOrderGenerator;

        /// <summary>
        /// The estimate time manager
        /// </summary>
        private IEstimTimeManager _estimTimeManager;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override WorkActionName Name { get; } = WorkActionName.BeginPrepareThermocycler;

        /// <summary>
        /// Initializes a new instance of the <see cref="BeginPrepareThermocycler" /> class.
        /// </summary>
        /// <param name="errorManager">The error manager.</param>
        /// <param name="manufacturingOrderDatasManager">The manufacturing order datas manager.</param>
        /// <param name="dalSupervisionFacade">The dal supervision facade.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="manufacturingOrderGenerator">The manufacturing order generator.</param>
        /// <param name="estimTimeManager">The estimate time manager.</param>
        public BeginPrepareThermocycler(IErrorManager errorManager, IManufacturingOrderDatasManager manufacturingOrderDatasManager, IDalSupervisionFacade dalSupervisionFacade, ILocationManager locationManager, IManufacturingOrderGenerator manufacturingOrderGenerator, IEstimTimeManager estimTimeManager) : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
        {
            _locationManager = locationManager;
            _manufacturingOrderGenerator = manufacturingOrderGenerator;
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
            // timeRef is taken before any chip work so TraceWorkActionEnd can log this action
            // against it at the end.
            var timeRef = _estimTimeManager.TimeRef();

            long? nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
            // jobId stays empty until the first chip matching either action sets it, and every
            // later matching chip is compared to it. Example: chips A (job J1, load), B (J1,
            // unload), C (J2, load) set jobId to J1, move A and B, then return Error at C.
            string jobId = string.Empty;
            bool chipsLoaded = false;
            // The NCT id must be present: casting a null long? to long throws.
            foreach (IChipDal chipDal in _locationManager.GetChipsByNct((long)nctId))
            {
                if (_locationManager.GetNextChipAction(chipDal) == InProcessNctRequestAction.PrepareLoadThermo)
                {
                    if (string.IsNullOrEmpty(jobId))
                    {
                        jobId = chipDal.JobId;
                    }

                    // A mismatch returns Error at once; chips handled earlier in the loop keep the
                    // status they were already given.
                    if (!string.Equals(chipDal.JobId, jobId))
                    {
                        const string methodName = nameof(ExecuteManufacturingOrder);
                        Trace.TraceError($"{Name}.{methodName} Chips to process belong to differents jobs : JobId {jobId} and JobId {chipDal.JobId}");
                        return ManufacturingOrderEndingState.Error;
                    }

                    _locationManager.UpdateChipStatus(chipDal.BarCode, ChipState.WaitForThermocycling, false);
                    chipsLoaded = true;
                }

                // Same job rule as the loading branch, but the chip is marked Thermocycled and
                // does not set chipsLoaded.
                if (_locationManager.GetNextChipAction(chipDal) == InProcessNctRequestAction.UnloadThermo)
                {
                    if (string.IsNullOrEmpty(jobId))
                    {
                        jobId = chipDal.JobId;
                    }

                    if (!string.Equals(chipDal.JobId, jobId))
                    {
                        const string methodName = nameof(ExecuteManufacturingOrder);
                        Trace.TraceError($"{Name}.{methodName} : JobId {jobId} and JobId {chipDal.JobId}");
                        return ManufacturingOrderEndingState.Error;
                    }

                    _locationManager.UpdateChipStatus(chipDal.BarCode, ChipState.Thermocycled, false);
                }
            }

            // chipsLoaded is set only by loading chips, so an NCT with only chips to unload leaves
            // the ThermocyclingLoad start untouched.
            if (chipsLoaded)
            {
                // The start is recorded once for the whole NCT, after every chip has been updated.
                _estimTimeManager.UpdateNctChipsStepRealTimeStart(nctId, TaskStep.ThermocyclingLoad);
            }

            _estimTimeManager.TraceWorkActionEnd($"{Name}", timeRef, $"NctId={nctId}");
            Trace.TraceInformation($"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
            // Success is returned whenever no job mismatch was found, including when no chip of
            // the NCT matched either action.
            return ManufacturingOrderEndingState.Success;
        }

        /// <summary>
        /// Prerequisites the specified manufacturing order.
        /// </summary>
        /// <param name="manufacturingOrder">The manufacturing order.</param>
        /// <returns><c>true</c> if [prerequisite] [the specified manufacturing order]; otherwise, <c>false</c>.</returns>
        public override bool Prerequisite(IManufacturingOrder manufacturingOrder)
        {
            // True only when the thermocycler booked for the NCT equals the thermocycler named in
            // the order; nothing is booked here.
            ThermoID? thermoId = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder);
            long? nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
            return (_locationManager.GetBookedThermocyclerByNct((long)nctId) == thermoId);
        }
    }
}
