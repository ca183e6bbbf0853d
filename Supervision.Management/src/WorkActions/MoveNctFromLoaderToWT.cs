/*
 * Moves one NCT from its loader slot into the working area. Prerequisite books the working tray
 * for the order's NCT and allows the order only when that NCT holds the booking. Execute then
 * checks, performs and records the slot-to-working-area move unless the NCT is already there,
 * releases the loading-move basket and asks the priority manager for the next request.
 */
using System.Diagnostics;
using CommonData.Interfaces;
using CommonDataEnumTypes;
using CommonException;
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
/// Move an Nct from the tray to the WorkingArea
/// </summary>
public sealed class MoveNctFromLoaderToWT : WorkActionBase
{
    private readonly ILocationManager _locationManager;
    private readonly ILoading _loading;
    private readonly IPriorityManager _priorityManager;

    public override WorkActionName Name { get; } = WorkActionName.MoveNCTFromLoaderToWT;

    public MoveNctFromLoaderToWT(IErrorManager errorManager,
        IDalSupervisionFacade dalSupervisionFacade,
        IManufacturingOrderDatasManager manufacturingOrderDatasManager,
        IEstimTimeManager estimTimeManager,
        ILocationManager locationManager, ILoading loading, IPriorityManager priority)
        : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
    {
        _locationManager = locationManager;
        _loading = loading;
        _priorityManager = priority;
    }

    /// <summary>
    /// Throws when the location manager doesn't know the NCT id; an NCT already in the working area
    /// skips the move and goes straight to the basket release and success.
    /// </summary>
    public override ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
    {
        Trace.TraceInformation(
            $"Execute {Name}", $"manufacturingOrder={manufacturingOrder}" , "Datas=" + _manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder));
        var startTime = EstimTimeManager.TimeRef();
        var nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);

        //DO NOT book/unbook the tray because the UnbookLoadingMoveBasket can be done later on

        // find the nct by its id
        var nct = _locationManager.GetNct((long)nctId);
        if (nct == null)
        {
            throw new ManagedException($"nct {nctId} doesn't found");
        }

        // not already in the working area
        if (nct.LoaderLocationId != LoaderLocation.WorkingArea)
        {
            _locationManager.CheckMoveNct((long)nctId, LoaderLocation.WorkingArea);

            _errorManager.Handle(() =>
                {
                    // The source slot is read from the NCT record, and the record is set to
                    // WorkingArea only after the blocking move returns.
                    _loading.MoveNctFromSlotToWa(nct.LoaderLocationId, CallingMode.Blocking, true);

                    _locationManager.UpdateMoveNct((long)nctId, LoaderLocation.WorkingArea);
                },
                new ErrorContext(ContextReference.MoveNct,
                    manufacturingOrder));
        }

        // release the w tray as it's been moved to where it's getting processed (WorkingArea)
        _locationManager.UnbookLoadingMoveBasket();
        // Called after the basket release, so the next request is chosen with the basket already
        // free.
        _priorityManager.DetermineNextRequestAction();
        EstimTimeManager.TraceWorkActionEnd(Name.ToString(), startTime, $"NctId={(nctId ?? 0)}");
        Trace.TraceInformation(
            $"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
        return ManufacturingOrderEndingState.Success;
    }

    public override bool Prerequisite(IManufacturingOrder manufacturingOrder)
    {
        var nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
        // BookWorkingTray returns the id of the NCT that holds the working-tray booking; if
        // another NCT holds it, the ids differ and the order waits. The booking is taken here, in
        // the prerequisite.
        var wtNct = _locationManager.BookWorkingTray((long)nctId);
        return wtNct == nctId;
    }
}
