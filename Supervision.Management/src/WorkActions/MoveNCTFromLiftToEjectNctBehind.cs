/*
 * Ejects an NCT behind the instrument. It checks that the NCT named in the order exists and is
 * recorded at the insert position, throwing `ManagedException` otherwise. It then runs the loading
 * eject command under the error manager with the `MoveNct` context. Start and end times go to the
 * estimated-time manager's trace, and the order returns `Success` once the command returns.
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
using Robotic.Loading;
using Supervision.Management.Managers;
using static Supervision.Management.ETA.ETAManager;
using System.Diagnostics;

namespace Supervision.Management.WorkActions
{
    /// <summary>
    /// Manage a manufacturing order who ejects a NCT behind the instrument
    /// </summary>
    public class MoveNCTFromLiftToEjectNctBehind : WorkActionBase
    {
        private ILocationManager _locationManager;
        private ILoading _loading;
        private readonly IFeaturesManager _featuresManager;

        /// <summary>
        /// Work action name
        /// </summary>
        public override WorkActionName Name { get; } = WorkActionName.MoveNCTFromLiftToEjectNctBehind;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorManager">Error manager</param>
        /// <param name="manufacturingOrderDatasManager">The manufacturing order datas manager</param>
        /// <param name="estimTimeManager">The estime time manager</param>
        /// <param name="dalSupervisionFacade">Dal</param>
        /// <param name="locationManager">The locatoin manager</param>
        /// <param name="loading">The loading</param>
        /// <param name="featuresManager">The features manager</param>
        public MoveNCTFromLiftToEjectNctBehind(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderDatasManager manufacturingOrderDatasManager, ETA.IEstimTimeManager estimTimeManager,
        ILocationManager locationManager, ILoading loading, IFeaturesManager featuresManager) : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
        {
            _locationManager = locationManager;
            _loading = loading;
            _featuresManager = featuresManager;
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

            // Reference time taken before the checks, so the traced duration includes them.
            double tBegin = EstimTimeManager.TimeRef();

            var nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
            // The cast throws `InvalidOperationException` when the order data holds no NCT id.
            INctDal? nctDal = _locationManager.GetNct((long)nctId!);
            // An unknown id aborts the order before any motion.
            if (nctDal is null)
            {
                throw new ManagedException($"{nctId} doesn't exists !");
            }
            // Precondition: the NCT's recorded loader location must be `InsertPosition`; any other
            // location throws with both locations in the message.
            if (nctDal.LoaderLocationId != LoaderLocation.InsertPosition)
            {
                throw new ManagedException($"{nctId} at {nctDal.LoaderLocationId} instead of {LoaderLocation.InsertPosition}");
            }

            _errorManager.Handle(() =>
            {
                // The command gets no NCT id or slot, only the calling mode and flag, so the
                // checks above are what tie it to this order's NCT. It is blocking, so the trace
                // below runs after the motion.
                _loading.MoveNCTFromLoaderToEjectNctBehind(CallingMode.Blocking, true);
            },
            new ErrorContext(ContextReference.MoveNct, manufacturingOrder));

            // Traced only on the success path; the throws above skip it.
            EstimTimeManager.TraceWorkActionEnd($"{Name}", tBegin, $"NctId={nctId}"); ;
            Trace.TraceInformation("Execute " + Name, $"return={ManufacturingOrderEndingState.Success}");
            return ManufacturingOrderEndingState.Success;
         }
    }
}
