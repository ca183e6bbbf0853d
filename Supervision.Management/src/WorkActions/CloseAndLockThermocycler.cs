/*
 * Closes and locks the lid of the thermocycler named in a manufacturing order, then marks the
 * order's NCT as thermocycling. ExecuteManufacturingOrder runs the close and the lock as two
 * separate error-handled blocks, each with its own error context. Only after both calls return
 * does EndExecuteManufacturingOrder update the NCT state and ask the priority manager for the next
 * request action. Prerequisite holds the order back until both ids are present and every chip
 * waiting for thermocycling sits in the thermocycler. The thermocycler feature must also be
 * available and booked for the NCT.
 */
using CommonData.Interfaces;

using CommonDataEnumTypes;

using CommonException;
using CommonException.Data;

using DalFacade.Library.Interfaces;

using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;

using FeaturesManagement;

using Robotic.Pressure;
using Robotic.Robot;

using Supervision.Management.ETA;
using Supervision.Management.Managers;

namespace Supervision.Management.WorkActions
{
    /// <summary>
    /// Class CloseAndLockThermocycler
    /// </summary>
    public class CloseAndLockThermocycler : WorkActionBase
    {
        private readonly IRobot _robot;

        private readonly IPressure _pressure;

        private readonly ILocationManager _locationManager;

        private readonly IPriorityManager _priorityManager;

        /// <summary>
        /// Feature availability gates both the lid move and Prerequisite, and this action can also
        /// set the lid feature back to available.
        /// </summary>
        private readonly IFeaturesManager _featuresManager;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override WorkActionName Name { get; } = WorkActionName.CloseAndLockThermocycler;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseAndLockThermocycler" /> class.
        /// </summary>
        /// <param name="errorManager">The error manager.</param>
        /// <param name="dalSupervisionFacade">The dal supervision facade.</param>
        /// <param name="manufacturingOrderDatasManager">The manufacturing order datas manager.</param>
        /// <param name="estimTimeManager">The estimate time manager.</param>
        /// <param name="robot">The robot.</param>
        /// <param name="pressure">The pressure.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="priorityManager">The priority manager.</param>
        /// <param name="featuresManager">The features manager.</param>
        public CloseAndLockThermocycler(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderDatasManager manufacturingOrderDatasManager, IEstimTimeManager estimTimeManager, IRobot robot, IPressure pressure, ILocationManager locationManager, IPriorityManager priorityManager, IFeaturesManager featuresManager) : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
        {
            _robot = robot;
            _pressure = pressure;
            _locationManager = locationManager;
            _priorityManager = priorityManager;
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

            // Value throws when the order has no thermocycler id; Prerequisite returns false in
            // that case.
            var thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder).Value;

            _errorManager.Handle(() =>
            {
                if (_robot.GetLidState(thermocyclerId) == LidStatus.NotClosed)
                {
                    // With the lid not closed and its lid feature in fault, the lid is not moved
                    // and the TC1- or TC2-specific error is raised instead.
                    if (!_featuresManager.FeatureIsAvailable(thermocyclerId == ThermoID.TC1 ? Features.LidTC1 : Features.LidTC2))
                    {
                        throw new ManagedException(thermocyclerId == ThermoID.TC1 ? ErrorCodes.TC1ClosingWithUnknownLidState : ErrorCodes.TC2ClosingWithUnknownLidState, $"Before closing the lid of {thermocyclerId}, its state is not closed while the lid feature is already in fault");
                    }

                    // Blocking mode, so the checks below run only after the move call has
                    // returned.
                    _robot.MoveLid(thermocyclerId, LidRequest.Close, CallingMode.Blocking);
                }
                else
                {
                    System.Diagnostics.Trace.TraceWarning($"Trying to close a lid that is already closed!", $"{thermocyclerId}");
                }

                // Given the throw above, this is reached with the feature unavailable only when
                // the lid did not read NotClosed, or when the move left the feature unavailable;
                // either way the lid feature is set back to available.
                if (!_featuresManager.FeatureIsAvailable(thermocyclerId == ThermoID.TC1 ? Features.LidTC1 : Features.LidTC2))
                {
                    _featuresManager.GetFeature(thermocyclerId == ThermoID.TC1 ? Features.LidTC1 : Features.LidTC2).SetAvailable();
                }

                // A user Stop All is checked after the lid step and raised as a ManagedException
                // inside the close block, under the CloseThermocycler context.
                if (_robot.IsStopped)
                {
                    throw new ManagedException(ErrorCodes.StopAllRequestedByUser, "The Stop All is requested");
                }
            }, new ErrorContext(ContextReference.CloseThermocycler, manufacturingOrder));

            _errorManager.Handle(() =>
            {
                // The lock is requested for the same thermocycler under the LockThermocycler
                // context, so its failures are reported apart from the close.
                _pressure.ThermocyclerLidLock(thermocyclerId, true, CallingMode.Blocking);
            }, new ErrorContext(ContextReference.LockThermocycler, manufacturingOrder));

            // NCT state changes only after both handled blocks have returned.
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
            // The NCT id must be present for this cast; the NCT is set to the Thermocycling
            // in-process action before the next request action is chosen.
            _locationManager.SetNctInProcess((long)nctId, InProcessNctRequestAction.Thermocycling);
            _priorityManager.DetermineNextRequestAction();
        }

        /// <summary>
        /// Prerequisites the specified manufacturing order.
        /// </summary>
        /// <param name="manufacturingOrder">The manufacturing order.</param>
        /// <returns><c>true</c> if [prerequisite] [the specified manufacturing order]; otherwise, <c>false</c>.</returns>
        public override bool Prerequisite(IManufacturingOrder manufacturingOrder)
        {
            long? nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
            if (nctId == null)
            {
                return false;
            }

            // Example: an NCT with three chips in WaitForThermocycling, two of them in the
            // thermocycler, fails here until the third is placed; chips in other states are not
            // considered.
            if (_locationManager.GetChipsByNct((long)nctId).Any(c => (c.State == ChipState.WaitForThermocycling) && !_locationManager.IsChipInThermocycler(c)))
            {
                return false;
            }

            ThermoID? thermoId = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder);
            if (thermoId == null)
            {
                return false;
            }

            // Any id other than TC1 is checked against the Thermo2 feature.
            if (!(_featuresManager.FeatureIsAvailable(thermoId == ThermoID.TC1 ? Features.Thermo1 : Features.Thermo2)))
            {
                return false;
            }

            // The booked thermocycler must match the order's; this check does not book it.
            if (_locationManager.GetBookedThermocyclerByNct((long)nctId) != thermoId)
            {
                return false;
            }

            return true;
        }
    }
}
