/*
 * Puts the NCT on the working tray back into its loader slot. Prerequisite waits until the robot
 * is ready, no chip is in the pinch, and the working-tray booking belongs to the order's NCT.
 * Execute looks up the NCT's loader stage slot, checks the move, and runs and records the blocking
 * working-area-to-slot move under the error manager. It then releases the working-tray booking and
 * the loading-move basket and asks the priority manager for the next request.
 */
using System.Diagnostics;
using CommonData.Interfaces;
using CommonDataEnumTypes;
using CommonException.Data;
using DalFacade.Library.Interfaces;
using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;
using Robotic.Loading;
using Supervision.Management.ETA;
using Supervision.Management.Managers;
using static Supervision.Management.ETA.ETAManager;

namespace Supervision.Management.WorkActions;

/// <summary>
///     Moves the instance from the robot to a tray
/// </summary>
public class MoveNctFromWTToLoader : WorkActionBase
{
    private readonly ILocationManager _locationManager;
    private readonly ILoading _loading;
    private readonly IPriorityManager _priorityManager;
    private readonly IModuleReference _moduleReference;
    private readonly IManufacturingOrderGenerator _manufacturingOrderGenerator;

    public override WorkActionName Name { get; } = WorkActionName.MoveNCTFromWTToLoader;

    public MoveNctFromWTToLoader(IErrorManager errorManager,
        IDalSupervisionFacade dalSupervisionFacade,
        IManufacturingOrderDatasManager manufacturingOrderDatasManager,
        IEstimTimeManager estimTimeManager,
        ILocationManager locationManager,
        IManufacturingOrderGenerator manufacturingOrderGenerator,
        IModuleReference moduleReference,
        ILoading loading, IPriorityManager priority)
        : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
    {
        _locationManager = locationManager;
        _loading = loading;
        _moduleReference = moduleReference;
        _priorityManager = priority;
    }

    /// <summary>
    /// An order without an NCT id fails before any check or move.
    /// </summary>
    public override ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
    {
        Trace.TraceInformation(
            $"Execute {Name}", $"manufacturingOrder={manufacturingOrder}" , "Datas=" + _manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder));

        var startTime = EstimTimeManager.TimeRef();

        var nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
        if (nctId == null)
            return ManufacturingOrderEndingState.Failed;

        // get the original location of the nct
        var location = _locationManager.GetNctStageLoader((long)nctId);

        // check the move of it
        _locationManager.CheckMoveNct((long)nctId, location);

        _errorManager.Handle(() =>
            {
                // The location record is updated only after the blocking move returns.
                _loading.MoveNctFromWaToSlot(location, CallingMode.Blocking, true);
                _locationManager.UpdateMoveNct((long)nctId, location);
            },
            new ErrorContext(ContextReference.MoveNct,
                manufacturingOrder));

        // Releases the working-tray booking taken through BookWorkingTray, then the loading-move
        // basket.
        _locationManager.UnbookWorkingTray((long)nctId);
        _locationManager.UnbookLoadingMoveBasket();
        _priorityManager.DetermineNextRequestAction();
        EstimTimeManager.TraceWorkActionEnd(Name.ToString(), startTime, $"NctId={(nctId ?? 0)}");
        Trace.TraceInformation(
            $"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
        return ManufacturingOrderEndingState.Success;
    }

    public override bool Prerequisite(IManufacturingOrder manufacturingOrder)
    {
        // Robot not ready or a chip is in the pinch
        // then the request stay pending
        var robot = _moduleReference.GlobalInstrument.Robot;
        if (robot.IsReady == false || robot.GetInstrumentStateChipInPinch(out _))
        {
            return false;
        }

        var nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);

        //in case of error and re-play the order
        var wtNct = _locationManager.GetBookedWorkingTray();
        // True only while the working tray is booked by this order's NCT; no booking is taken
        // here.
        return wtNct == nctId;
    }
}
