/*
 * Returns a clamped NCT from the insert position to the lift slot it came from. Execution first
 * marks the two-inserted-NCT loading feature available. It then checks that the NCT exists and is
 * at the insert position, throwing `ManagedException` otherwise. Inside the error manager it moves
 * the NCT to its `OriginalLiftSlotId` and records that slot as its location.
 */
using CommonData.Interfaces;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;
using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;
using FeaturesManagement;
using FeaturesManagement.InstrumentFeatures;
using Robotic.Loading;
using Supervision.Management.Managers;
using static Supervision.Management.ETA.ETAManager;
using System;
using System.Diagnostics;

namespace Supervision.Management.WorkActions
{
    /// <summary>
    /// Manage a manufacturing order of move a clamped NCT from insert to lift
    /// </summary>
    public class MoveNCTClampedFromInsertToLift : WorkActionBase
    {
        private ILocationManager _locationManager;
        private IFeatureLoadingTwoNctInserted _featureLoadingTwoNctInserted;
        private readonly ILoading _loading;

        /// <summary>
        /// Name of work action
        /// </summary>
        public override WorkActionName Name { get; } = WorkActionName.MoveNCTClampedFromInsertToLift;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorManager">Error manager</param>
        /// <param name="manufacturingOrderDatasManager">The manufacturing order datas manager</param>
        /// <param name="estimTimeManager">The estim time manager</param>
        /// <param name="dalSupervisionFacade">Dal</param>
        /// <param name="locationManager">The location manager</param>
        /// <param name="loading">The loading</param>
        /// <param name="featureManager">The features manager</param>
        public MoveNCTClampedFromInsertToLift(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderDatasManager manufacturingOrderDatasManager,
             ETA.IEstimTimeManager estimTimeManager, ILocationManager locationManager, ILoading loading, IFeaturesManager featureManager)
        : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
        {
            _locationManager = locationManager;
            // The feature is looked up by `LoadingTwoChipPlatesInserted`. If it does not implement
            // `IFeatureLoadingTwoNctInserted`, the `as` cast stores null, and `SetAvailable` in
            // `ExecuteManufacturingOrder` then throws `NullReferenceException`.
            _featureLoadingTwoNctInserted = (featureManager.GetFeature(Features.LoadingTwoChipPlatesInserted) as IFeatureLoadingTwoNctInserted)!;
            _loading = loading;
        }


        /// <summary>
        /// Execute a manufacturing order
        /// </summary>
        /// <param name="manufacturingOrder">The manufacturing order</param>
        public override ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
        {
            Trace.TraceInformation("Execute " + Name,
                                $"manufacturingOrder={manufacturingOrder}",
                                "Datas=" + _manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder));

            // Start time in milliseconds from `Environment.TickCount64`, handed to
            // `TraceWorkActionEnd` as the begin value.
            long tBegin = Environment.TickCount64;
            // Called before any check, so the feature is marked available even when the NCT checks
            // below throw.
            _featureLoadingTwoNctInserted.SetAvailable();

            var nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
            // The cast throws `InvalidOperationException` when the order carries no NCT id.
            INctDal? nct = _locationManager.GetNct((long)nctId!);

            if (nct is null)
            {
                throw new ManagedException($"{nctId} doesn't exists !");
            }
            // Precondition: the NCT has to be recorded at the insert position; any other loader
            // location aborts the order before any motion.
            if (nct.LoaderLocationId != LoaderLocation.InsertPosition)
            {
                throw new ManagedException($"{nctId} at {nct.LoaderLocationId} instead of {LoaderLocation.InsertPosition}");
            }

            // The destination is the lift slot the NCT originally came from; the forced cast
            // throws when that slot was never recorded.
            LoaderLocation SlotDest = (LoaderLocation)nct.OriginalLiftSlotId!;

            _errorManager.Handle(() =>
            {
                _loading.MoveNctClampedFromInsertToLoader(SlotDest, CallingMode.Blocking, true);
                // Inside the same delegate as the move, so the new slot is recorded only when the
                // loading call returns without throwing.
                _locationManager.UpdateMoveNct(nct.Id, SlotDest);
            },
            new ErrorContext(ContextReference.MoveNct, manufacturingOrder));

            EstimTimeManager.TraceWorkActionEnd($"{Name}", tBegin, $"NctId={nctId}"); ;
            Trace.TraceInformation("Execute " + Name, $"return={ManufacturingOrderEndingState.Success}");
            return ManufacturingOrderEndingState.Success;
        }
    }
}
