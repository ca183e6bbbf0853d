using CommonData.Interfaces;

using CommonDataEnumTypes;

using CommonException;
using CommonException.Data;

using DalFacade.Library.Interfaces;

using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;

using FeaturesManagement;

using Robotic.Robot;
using Robotic.Thermocycler;

using Supervision.Management.ETA;
using Supervision.Management.Managers;

namespace Supervision.Management.WorkActions
{
    /// <summary>
    /// Class CloseThermocyclerAction
    /// </summary>
    public class CloseThermocyclerAction : WorkActionBase
    {
        private readonly IRobot _robot;

        private readonly ILocationManager _locationManager;
        
        private readonly IPriorityManager _priorityManager;

        private readonly IFeaturesManager _featuresManager;

        private readonly IThermoFactory _thermoFactory;

        private readonly IThermo _thermo1;

        private readonly IThermo _thermo2;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override WorkActionName Name { get; } = WorkActionName.CloseThermocycler;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseThermocyclerAction" /> class.
        /// </summary>
        /// <param name="errorManager">The error manager.</param>
        /// <param name="dalSupervisionFacade">The dal supervision facade.</param>
        /// <param name="robot">The robot.</param>
        /// <param name="manufacturingOrderDatasManager">The manufacturing order datas manager.</param>
        /// <param name="estimTimeManager">The estimate time manager.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="priorityManager">The priority manager.</param>
        /// <param name="thermoFactory">The thermo factory.</param>
        /// <param name="featuresManager">The features manager.</param>
        public CloseThermocyclerAction(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IRobot robot, IManufacturingOrderDatasManager manufacturingOrderDatasManager, IEstimTimeManager estimTimeManager, ILocationManager locationManager, IPriorityManager priorityManager, IThermoFactory thermoFactory, IFeaturesManager featuresManager) : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
        {
            _robot = robot;
            _locationManager = locationManager;
            _priorityManager = priorityManager;

            _featuresManager = featuresManager;

            _thermoFactory = thermoFactory;
            // Both thermocycler handles are fetched once here and reused for every run of this
            // singleton action.
            _thermo1 = _thermoFactory.Thermo(ThermoID.ThermoID1);
            _thermo2 = _thermoFactory.Thermo(ThermoID.ThermoID2);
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

            var thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder).Value;

            _errorManager.Handle(() =>
            {
                if (_robot.GetLidState(thermocyclerId) == LidStatus.Open)
                {
                    // Cycles are stopped and activation states reset before the lid moves, and
                    // only when the lid is reported open.
                    IThermo thermo = thermocyclerId == ThermoID.ThermoID1 ? _thermo1 : _thermo2;
                    thermo.StopAllCycles();
                    thermo.SetActivationStates(true, true, false, false, false, false, false, false);

                    if (!_featuresManager.FeatureIsAvailable(thermocyclerId == ThermoID.ThermoID1 ? Features.LidThermo1 : Features.LidThermo2))
                    {
                        throw new ManagedException(thermocyclerId == ThermoID.ThermoID1 ? ErrorCodes.Thermo1LidFeatureInFault : ErrorCodes.Thermo2LidFeatureInFault, $"Before closing the lid of {thermocyclerId}, its state is not closed while the lid feature is already in fault");
                    }

                    _robot.MoveLid(thermocyclerId, LidRequest.Close, CallingMode.Blocking);
                }
                else
                {
                    System.Diagnostics.Trace.TraceWarning($"Trying to close a lid that is already closed!", $"{thermocyclerId}");
                }

                // Reaching this point means the lid is closed, so a lid feature in fault is marked
                // available again.
                if (!_featuresManager.FeatureIsAvailable(thermocyclerId == ThermoID.ThermoID1 ? Features.LidThermo1 : Features.LidThermo2))
                {
                    _featuresManager.GetFeature(thermocyclerId == ThermoID.ThermoID1 ? Features.LidThermo1 : Features.LidThermo2).SetAvailable();
                }

                // A Stop All request raised during the move aborts before the NCT state is reset.
                if (_robot.IsStopped)
                {
                    throw new ManagedException(ErrorCodes.StopAllIsOnRequest, "The Stop All is requested");
                }
            }, new ErrorContext(ContextReference.Supervision, manufacturingOrder));

            EndExecuteManufacturingOrder(manufacturingOrder);

            _estimTimeManager.TraceWorkActionEnd($"{Name}", timeRef, $"ThermocyclerId={thermocyclerId}");
            System.Diagnostics.Trace.TraceInformation($"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
            return ManufacturingOrderEndingState.Success;
        }

        /// <summary>
        /// Ends the execute manufacturing order.
        /// </summary>
        /// <param name="manufacturingOrder">The manufacturing order.</param>
        public override void EndExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
        {
            long? nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
            // Unlike CloseAndLockThermocycler, this clears the NCT's in-process action instead of
            // moving on to chip preparation.
            _locationManager.SetNctInProcess((long)nctId, InProcessNctRequestAction.None);
            _priorityManager.DetermineNextRequestAction();
        }
    }
}
