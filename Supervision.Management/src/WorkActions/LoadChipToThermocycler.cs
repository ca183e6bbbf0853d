/*
 * Runs one chip-loading step for an NCT whose thermocycler is booked. It picks the first chip of
 * that NCT that sits in working tray 1 to 3, has not failed and whose next action is
 * thermocycling. It stores that chip's barcode in the order data, has the robot move the chip to
 * the location the location manager gives, and records the new location. `_chipToMove` carries the
 * choice from `ExecuteManufacturingOrder` into `EndExecuteManufacturingOrder`, which `Execute`
 * calls itself. `End` then requests another load while chips keep being found, and ends the
 * sequence once none is found. `Prerequisite` admits the order only when the NCT is in the loader
 * working area and its booked thermocycler is the order's.
 */
using CommonData.Interfaces;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;
using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;
using Robotic.Robot;
using Supervision.Management.ETA;
using Supervision.Management.Managers;
using Supervision.Management.ManufacturingOrders;
using Supervision.Management.RequestAction;
using System.Diagnostics;
using System.Linq;
using static Supervision.Management.ETA.ETAManager;

namespace Supervision.Management.WorkActions
{
    /// <summary>
    /// Manufacturing order of load a chip to a thermocycler
    /// </summary>
    public class LoadChipToThermocycler : WorkActionBase
    {
        private readonly IRobot _robot;
        private readonly IManufacturingOrderGenerator _manufacturingOrderGenerator;
        private readonly ILocationManager _locationManager;
        private readonly IPriorityManager _priorityManager;

        /// <summary>
        /// Written by `ExecuteManufacturingOrder` and read by `EndExecuteManufacturingOrder`, so
        /// `End` has to run after `Execute` for the same order; null there means no chip was left
        /// to load.
        /// </summary>
        private IChipDal? _chipToMove; // Chip to Load

        /// <summary>
        /// Work action name
        /// </summary>
        public override WorkActionName Name { get; } = WorkActionName.LoadChipToThermocycler;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorManager">Error manager</param>
        /// <param name="dalSupervisionFacade">Dal facade</param>
        /// <param name="manufacturingOrderDatasManager">The manufacturing order datas manager</param>
        /// <param name="estimTimeManager">The estim time manager</param>
        /// <param name="robot">Robot motion</param>
        /// <param name="manufacturingOrderGenerator">Manufacturing Order Generator</param>
        /// <param name="locationManager">The location Manager</param>
        /// <param name="priorityManager">The priority Manager</param>
        public LoadChipToThermocycler(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderDatasManager manufacturingOrderDatasManager, ETA.IEstimTimeManager estimTimeManager, IRobot robot,
            IManufacturingOrderGenerator manufacturingOrderGenerator, ILocationManager locationManager, IPriorityManager priorityManager)
        : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager , estimTimeManager )
        {
            _manufacturingOrderGenerator = manufacturingOrderGenerator;
            _robot = robot;
            _locationManager = locationManager;
            _priorityManager = priorityManager;
            // EstimTimeManager is the estimated-time manager used for start times and end-of-action traces in
            // every work action.
            EstimTimeManager = estimTimeManager;
            _chipToMove = default;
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

            double tBegin = EstimTimeManager.TimeRef();

            // Casting the nullable result with `!` throws `InvalidOperationException` when the
            // order data holds no NCT id, so the order must carry one.
            long nctId = (long)_manufacturingOrderDatasManager.GetNctId(manufacturingOrder)!;

            var chips = _locationManager.GetChipsByNct(nctId);

            // Read here only for the end-of-action trace; the same cast throws if the order has no
            // thermocycler id.
            var thermocyclerId = (ThermoID)_manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder)!;

            // Reset before the search so a chip chosen by an earlier order on this instance cannot
            // be taken as this order's choice.
            _chipToMove = default;
            foreach (var chip in chips)          //looking for the chip to move: the first chip that is at position 1 to 3 of nct and isn't completed
            {
                // The tray test compares underlying enum values, so every location between
                // `WorkingTray_1` and `WorkingTray_3` counts. A chip at `WorkingTray_2`, not
                // `Failed`, whose next action is `Thermocycling` is chosen; a chip at
                // `WorkingTray_1` whose next action is something else is skipped.
                if (chip.CurrentLocation >= RoboticLocation.WorkingTray_1 && chip.CurrentLocation <= RoboticLocation.WorkingTray_3 &&
                    chip.State != ChipState.Failed &&
                    _locationManager.GetNextChipAction(chip) == InProcessNctRequestAction.Thermocycling)
                {
                    // The cast needs the chip to be a concrete `ChipDal`.
                    _chipToMove = (ChipDal)chip;
                    // The barcode entry is updated in place when the order already has one and
                    // added otherwise, so the order keeps a single `ChipBarCode` entry holding the
                    // chip being moved.
                    var chipBarCodeData = _manufacturingOrderDatasManager.GetManufacturingOrderDatas(manufacturingOrder).FirstOrDefault(d => d.Name == OrderDataName.ChipBarCode);
                    if (chipBarCodeData is null)
                    {
                        _manufacturingOrderDatasManager.AddManufacturingOrderDatas(manufacturingOrder, new ManufacturingOrderData()
                        {
                            ManufacturingOrderId = manufacturingOrder.Id,
                            Name = OrderDataName.ChipBarCode,
                            Value = _chipToMove.BarCode
                        });
                    }
                    else
                    {
                        chipBarCodeData.Value = _chipToMove.BarCode;
                    }
                    // Only the first matching chip is handled per order; the remaining chips are
                    // reached through the next load order requested in
                    // `EndExecuteManufacturingOrder`.
                    break;
                }
            }

            if (_chipToMove != null)
            {
                // Asked before the move, while the chip's stored location is still its tray
                // position.
                RoboticLocation destination = _locationManager.GetNextLocation(_chipToMove);
                

                _errorManager.Handle(() =>
                {
                    Trace.TraceInformation($"Move Chip {_chipToMove.BarCode} from CurrentLocation {_chipToMove.CurrentLocation} to {destination}");
                    // `CurrentLocation` is forced to non-null; the chip passed the tray-range test
                    // above, so it holds a value here.
                    _robot.MoveChip((RoboticLocation)_chipToMove.CurrentLocation!, destination, MovementSet.NonPartitionedChip, CallingMode.Blocking, true);
                }
                   ,
                    new ErrorContext(ContextReference.MoveChip, manufacturingOrder));

                // Recorded only after the `Handle` call returns, so the stored location follows
                // the robot move.
                _locationManager.UpdateChipCurrentLocation(_chipToMove.BarCode, destination);
            }

            // Verify is stopped
            _errorManager.Handle(() => { if (_robot.IsStopped) { throw new ManagedException(ErrorCodes.StopAllRequestedByUser, "The Stop All is requested"); } },
                        new ErrorContext(ContextReference.MoveChip, manufacturingOrder));

            // `Execute` ends by chaining the follow-up order itself. This runs after the stop-all
            // check and whether or not a chip was moved.
            EndExecuteManufacturingOrder(manufacturingOrder);
            // An empty barcode is traced when no chip qualified.
            EstimTimeManager.TraceWorkActionEnd($"{Name}", tBegin, $"ThermocyclerId={thermocyclerId}", "ChipBarCode=" +( _chipToMove is null ? "" : _chipToMove.BarCode));
            Trace.TraceInformation("Execute " + Name, $"return={ManufacturingOrderEndingState.Success}");
            return ManufacturingOrderEndingState.Success;
        }

        /// <summary>
        /// End method for a manufacturing order
        /// </summary>
        /// <param name="manufacturingOrder">The manufacturing order</param>
        public override void EndExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
        {
            // Left nullable here because the trace and `UpdateNctChipsStepRealTimeEnd` take it as
            // is; the other calls force it with `!`.
            long? nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
            var thermocyclerId = (ThermoID)_manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder)!;

            // No chip was moved, so loading for this NCT is over and the thermocycler is either
            // started or closed.
            if (_chipToMove is null)
            {
                // Chips already in the thermocycler mean at least one load happened, so
                // thermocycling is requested for the same thermocycler and NCT.
                if (_locationManager.GetChipsByThermocycler(thermocyclerId).Count > 0)
                {
                    Trace.TraceInformation($"{"LoadChipToThermocycler"} NctId: {nctId} Thermo: {thermocyclerId} OF:{manufacturingOrder.Id} " +
                                           $"Booked:{_locationManager.GetBookedThermocyclerByNct((long)nctId!)}");

                    new StartThermocycling(_manufacturingOrderGenerator).Request(thermocyclerId, (long)nctId!, manufacturingOrder);
                }
                else
                {
                    // Nothing was loaded. The NCT is set back to no process, the thermocycler
                    // booking is released so `Prerequisite` fails for it, and a close of the
                    // thermocycler is requested.
                    _locationManager.SetNctInProcess((long)nctId!, InProcessNctRequestAction.NoProcess);
                    _locationManager.UnbookThermocycler(thermocyclerId);
                    new StartCloseThermocycler(_manufacturingOrderGenerator).Request(thermocyclerId, (long)nctId!, manufacturingOrder);
                }
                // Marks the real end of the thermocycling-load step for the NCT's chips, in both
                // branches above.
                EstimTimeManager.UpdateNctChipsStepRealTimeEnd(nctId, TaskStep.ThermocyclingLoad);
            }
            else
            {
                // A chip was moved, so one more load order is requested. The cycle of one chip per
                // order repeats until the search finds no chip.
                new StartLoadChipToThermocycler(_manufacturingOrderGenerator).Request(thermocyclerId, (long)nctId!, manufacturingOrder);
            }
            // Runs after every branch so the priority manager re-plans with the order just
            // requested.
            _priorityManager.DetermineNextRequestAction();
        }

        /// <summary>
        /// Determine if a manufacturing order have to be planned.
        /// </summary>
        /// <param name="manufacturingOrder">The manufacturing order</param>
        /// <returns>true if the manufacturing order manage the work action ; false otherwise</returns>
        public override bool Prerequisite(IManufacturingOrder manufacturingOrder)
        {
            // The cast runs before the NCT check, so an order without a thermocycler id throws
            // instead of returning false.
            ThermoID thermocyclerId = (ThermoID)_manufacturingOrderDatasManager.GetThermocyclerId(manufacturingOrder)!;
            long? nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);

            if (!nctId.HasValue)
                return false;

            // Check the NCT in the loader is this one
            var loaderNct = _locationManager.GetNct(LoaderLocation.WorkingArea);
            // The order applies only to the NCT currently in the loader working area; an empty
            // working area or another NCT there rejects it.
            if (loaderNct is null || nctId != loaderNct.Id)
                return false;

            // Planned only when the thermocycler booked for this NCT is the one named in the
            // order.
            return _locationManager.GetBookedThermocyclerByNct((long)nctId) == thermocyclerId;
        }

        /// <summary>
        /// Verify if the Stop All is requested
        /// </summary>
        private void VerifyStopAll()
        {
            if (_robot.IsStopped)
            {
                throw new ManagedException(ErrorCodes.StopAllRequestedByUser, "The Stop All is requested");
            }
        }
    }
}
