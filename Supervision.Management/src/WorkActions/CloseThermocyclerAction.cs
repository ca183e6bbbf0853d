/*
 * Closes the lid of the thermocycler named in a manufacturing order without locking it, then
 * clears the NCT's in-process action. Both thermocycler handles are fetched from the factory once,
 * in the constructor, and ExecuteManufacturingOrder picks one by id. When the lid reads NotClosed,
 * that thermocycler's cycles are stopped and its activation states set, and then the lid is closed
 * inside one error-handled block. EndExecuteManufacturingOrder then sets the NCT to NoProcess and
 * asks the priority manager for the next request action.
 */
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

        /// <summary>
        /// _thermo1 and _thermo2 are resolved once at construction and reused for every order;
        /// _thermoFactory is not called again.
        /// </summary>
        private readonly IThermo _thermo1;

        private readonly IThermo _thermo2;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override WorkActionName Name { get; } = WorkActionName.CloseThermocyclerAction;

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
            _thermo1 = _thermoFactory.Thermo(ThermoID.TC1);
            _thermo2 = _thermoFactory.Thermo(ThermoID.TC2);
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

            // Value throws when the order carries no thermocycler id, so the order must name one.
            var thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder).Value;

            _errorManager.Handle(() =>
            {
                if (_robot.GetLidState(thermocyclerId) == LidStatus.NotClosed)
                {
                    // Any id other than TC1 selects _thermo2.
                    IThermo thermo = thermocyclerId == ThermoID.TC1 ? _thermo1 : _thermo2;
                    // Cycles are stopped and activation states set before the lid feature is
                    // checked, so they take effect even when the error below is then raised.
                    thermo.StopAllCycles();
                    thermo.SetActivationStates(true, true, false, false, false, false, false, false);

                    // A lid that is not closed while its lid feature is in fault is not moved; the
                    // TC1- or TC2-specific error is raised instead.
                    if (!_featuresManager.FeatureIsAvailable(thermocyclerId == ThermoID.TC1 ? Features.LidTC1 : Features.LidTC2))
                    {
                        throw new ManagedException(thermocyclerId == ThermoID.TC1 ? ErrorCodes.TC1ClosingWithUnknownLidState : ErrorCodes.TC2ClosingWithUnknownLidState, $"Before closing the lid of {thermocyclerId}, its state is not closed while the lid feature is already in fault");
                    }

                    _robot.MoveLid(thermocyclerId, LidRequest.Close, CallingMode.Blocking);
                }
                else
                {
                    System.Diagnostics.Trace.TraceWarning($"Trying to close a lid that is already closed!", $"{thermocyclerId}");
                }

                // Reached with the feature unavailable only when the lid did not read NotClosed or
                // the move left it unavailable; the lid feature is then set available again.
                if (!_featuresManager.FeatureIsAvailable(thermocyclerId == ThermoID.TC1 ? Features.LidTC1 : Features.LidTC2))
                {
                    _featuresManager.GetFeature(thermocyclerId == ThermoID.TC1 ? Features.LidTC1 : Features.LidTC2).SetAvailable();
                }

                // A user Stop All is raised as a ManagedException inside the handled block, under
                // the CloseThermocycler context.
                if (_robot.IsStopped)
                {
                    throw new ManagedException(ErrorCodes.StopAllRequestedByUser, "The Stop All is requested");
                }
            }, new ErrorContext(ContextReference.CloseThermocycler, manufacturingOrder));

            // Runs after the handled block returns; this action closes the lid but does not lock
            // it.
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
            // NoProcess clears the NCT's in-process action, where CloseAndLockThermocycler sets
            // Thermocycling instead; the NCT id must be present for the cast.
            _locationManager.SetNctInProcess((long)nctId, InProcessNctRequestAction.NoProcess);
            // The next request action is chosen only after the NCT state has been updated.
            _priorityManager.DetermineNextRequestAction();
        }
    }
}
