/*
 * Opens the lid of the thermocycler named in the order. Prerequisite allows the order only when
 * the thermocycler booked for the order's NCT is the one the order names. Execute, inside the
 * error manager, requires the lid to report Closed, runs a blocking open, fails if a stop-all was
 * raised in the meantime, and marks the matching lid feature as available. The priority manager is
 * asked for the next request in EndExecuteManufacturingOrder, not at the end of Execute.
 */
using System.Diagnostics;
using CommonData.Interfaces;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using DalFacade.Library.Interfaces;
using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;
using FeaturesManagement;
using Robotic.Robot;
using Supervision.Management.ETA;
using Supervision.Management.Managers;
using static Supervision.Management.ETA.ETAManager;

namespace Supervision.Management.WorkActions;

/// <summary>
///     Open the thermocycler
/// </summary>
public class OpenThermocyclerAction : WorkActionBase
{
    private readonly IRobot _robot;
    private readonly ILocationManager _locationManager;
    private readonly IPriorityManager _priorityManager;
    private readonly IFeaturesManager _featuresManager;

    public override WorkActionName Name { get; } = WorkActionName.OpenThermocyclerAction;

    public OpenThermocyclerAction(IErrorManager errorManager,
        IDalSupervisionFacade dalSupervisionFacade,
        IManufacturingOrderDatasManager manufacturingOrderDatasManager,
        IEstimTimeManager estimTimeManager,
        IRobot robot,
        ILocationManager locationManager,
        IPriorityManager priorityManager,
        IFeaturesManager featuresManager)
        : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
    {
        _robot = robot;
        _locationManager = locationManager;
        _priorityManager = priorityManager;
        _featuresManager = featuresManager;
    }

    public override ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
    {
        Trace.TraceInformation(
            $"Execute {Name}", $"manufacturingOrder={manufacturingOrder}", "Datas=" + _manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder));
        var startTime = EstimTimeManager.TimeRef();
        // The order must carry a thermocycler id; reading Value throws if it has none.
        var thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder)!.Value;

        _errorManager.Handle(() =>
            {
                // A lid not reported as closed before the opening move refuses the order; the
                // error code differs between the slow and the fast thermocycler.
                if (_robot.GetLidState(thermocyclerId) != LidStatus.Closed)
                {
                    throw new ManagedException(
                        thermocyclerId == ThermoID.TC1
                            ? ErrorCodes.TC1OpeningWithUnknownLidState
                            : ErrorCodes.TC2OpeningWithUnknownLidState,
                        $"Before opening the lid of {thermocyclerId}, its state is not closed");
                }
                // A blocking open, so the stop check below runs only after the move returns.
                _robot.MoveLid(thermocyclerId, LidRequest.Open,CallingMode.Blocking);

                // A stop-all raised during the move turns the open into a StopAllRequestedByUser
                // error even though the move returned.
                if (_robot.IsStopped)
                {
                    throw new ManagedException(ErrorCodes.StopAllRequestedByUser, "The Stop All is requested");
                }
                
                // After the open, the lid feature for this thermocycler (LidTC1 for TC1, LidTC2
                // otherwise) is set available if it is not available already.
                if (!_featuresManager.FeatureIsAvailable(thermocyclerId == ThermoID.TC1 ? Features.LidTC1 : Features.LidTC2))
                {
                    _featuresManager.GetFeature(thermocyclerId == ThermoID.TC1
                        ? Features.LidTC1
                        : Features.LidTC2).SetAvailable();
                }
            },
            new ErrorContext(ContextReference.OpenThermocycler, manufacturingOrder));
        
        EstimTimeManager.TraceWorkActionEnd(Name.ToString(), startTime, $"ThermocyclerId={thermocyclerId}");
        Trace.TraceInformation(
            $"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
        return ManufacturingOrderEndingState.Success;
    }

    /// <summary>
    /// Picks the next request here, after execution ends, not inside ExecuteManufacturingOrder.
    /// </summary>
    public override void EndExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
    {
        _priorityManager.DetermineNextRequestAction();
    }

    public override bool Prerequisite(IManufacturingOrder manufacturingOrder)
    {
        var thermoIdExpected = _manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder);
        // The order must carry an NCT id; reading Value throws if it has none.
        var nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder)!.Value;

        var thermoIdBooked = _locationManager.GetBookedThermocyclerByNct(nctId);

        // True only when the thermocycler booked for the NCT equals the one the order names, so a
        // lid booked for another NCT is not opened.
        return thermoIdBooked == thermoIdExpected;
    }
}
