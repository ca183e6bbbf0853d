/*
 * Ejects one NCT from the instrument to the user, either from a loader slot (Slot1 to Slot8) or
 * from the insert position, and keeps the location manager and the stored chip data in step.
 * Prerequisite decides when the order may run: it lets through NCTs that need no loader work or
 * sit at the insert position. A slot NCT must be next in the eject list with the insertion area
 * empty, and Prerequisite then switches the insert-area status to ejection.
 * ExecuteManufacturingOrder finds where the NCT is, runs the robot moves inside the error manager,
 * stores and checks the barcodes read on the way out, then releases the booked slot and asks the
 * priority manager for the next request.
 */
using System.Collections.Generic;
using System.Diagnostics;
using CommonData.Interfaces;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;
using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;
using Robotic;
using Robotic.Loading;
using Supervision.Management.ETA;
using Supervision.Management.Managers;
using static Supervision.Management.ETA.ETAManager;
using InsertAreaCase = CommonData.EnumTypes.InsertAreaCase;

namespace Supervision.Management.WorkActions;

/// <summary>
///     Eject an Nct that is either on a loader tray or an insertion area location
/// </summary>
public class MoveNctFromLoaderOrInsertToOutside : WorkActionBase
{
    /// <summary>
    /// Tracks NCT positions and the working-tray and slot bookings; every move below is checked or
    /// recorded through it.
    /// </summary>
    private readonly ILocationManager _locationManager;
    private readonly IPriorityManager _priorityManager;

    /// <summary>
    /// Drives the loader hardware moves; the global instrument is only read for the license's lift
    /// level count.
    /// </summary>
    private readonly ILoading _loading;
    private readonly IGlobalInstrument _globalInstrument;

    public override WorkActionName Name { get; } = WorkActionName.MoveNCTFromLoaderOrInsertToOutside;

    public MoveNctFromLoaderOrInsertToOutside(IErrorManager errorManager,
        IDalSupervisionFacade dalSupervisionFacade,
        IManufacturingOrderDatasManager manufacturingOrderDatasManager,
        IEstimTimeManager estimTimeManager,
        ILocationManager locationManager,
        ILoading loading, IPriorityManager priorityManager, IGlobalInstrument globalInstrument)
        : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
    {
        _locationManager = locationManager;
        _priorityManager = priorityManager;
        _loading = loading;
        _globalInstrument = globalInstrument;
    }

    /// <summary>
    /// Returns Success on every path that does not throw, including the early returns when there is
    /// nothing to eject.
    /// </summary>
    public override ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
    {
        Trace.TraceInformation(
            $"Execute {Name}", $"manufacturingOrder={manufacturingOrder}", "Datas=" + _manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder));
        var startTime = EstimTimeManager.TimeRef();

        // retrieves the Nct from the unload ManufacturingOrder
        var nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);

        // Stays null when an NCT sits at the insert position without a known id; later steps that
        // use the NCT's id check for null or are reachable only with an id.
        INctDal? nct = null;

        LoaderLocation nctLocation;
        // Without an id in the order, only the insert position is considered, and an NCT found
        // there is ejected whether or not the location manager knows its id.
        if (nctId == null)
        {
            //can be in insert position
            var nctIdInsertFrame = _locationManager.GetNctInInsertionLocation();

            if (nctIdInsertFrame == null && _locationManager.IsNctInInsertPosition())
            {
                nctLocation = LoaderLocation.InsertPosition;
            }
            else if (nctIdInsertFrame != null && _locationManager.IsNctInInsertPosition())
            {
                nctLocation = LoaderLocation.InsertPosition;
                nct = _locationManager.GetNct((long)nctIdInsertFrame);
            }
            else
            {
                // No NCT at the insert position, so there is nothing to move and the order is
                // reported as a success.
                Trace.TraceInformation(
                    $"Execute {Name}",
                    $"manufacturingOrder={manufacturingOrder}. NctId={nctId} is not in the machine. Nothing to eject");

                return ManufacturingOrderEndingState.Success;
            }
        }
        else
        {
            // find the nct by its id
            nct = _locationManager.GetNct((long)nctId);
            if (nct == null)
            {
                Trace.TraceInformation(
                    $"Execute {Name}",
                    $"manufacturingOrder={manufacturingOrder}. NctId={nctId} is not in the machine. Nothing to eject");
                return ManufacturingOrderEndingState.Success;
            }

            // The loader location comes from the NCT record held by the location manager.
            nctLocation = nct.LoaderLocationId;

            if (nctLocation == LoaderLocation.OutOfTheMachine)
            {
                Trace.TraceInformation(
                    $"Execute {Name}",
                    $"manufacturingOrder={manufacturingOrder}. NctId={nctId} is OutOfTheMachine. Nothing to eject");
                return ManufacturingOrderEndingState.Success;
            }

            // Only the insert position and Slot1 to Slot8 can be ejected; any other location, such
            // as the working area, is refused with an exception before any move.
            if (nctLocation != LoaderLocation.InsertPosition)
            {
                if ((nctLocation >= LoaderLocation.Slot1 && nctLocation <= LoaderLocation.Slot8) == false)
                {
                    throw new ManagedException(
                        $"{nctId} in {nctLocation} instead of in the loading module");
                }
            }

            // The move to ReturnToUserPosition is checked before the hardware runs; the insert
            // path without an id skips this check.
            _locationManager.CheckMoveNct(nct.Id, LoaderLocation.ReturnToUserPosition);
        }

        _errorManager.Handle(() =>
            {
                if (nctLocation == LoaderLocation.InsertPosition)
                {
                    // The insert-to-outside move needs a loader slot location: the booked working
                    // tray's original slot if a tray is booked, else the first empty slot, else a
                    // slot freed on the spot.
                    var bookedSlot = _locationManager.GetBookedWorkingTray();
                    var freeWorkingTrayId = false;
                    INctDal? neededInWaForFreeWtNct = null;
                    LoaderLocation? newStoringPlace;
                    if (bookedSlot == null)
                    {
                        if (_locationManager.IsLoaderFull() == false)
                        {
                            newStoringPlace = _locationManager.GetFirstEmptySlot();
                        }
                        else
                        {
                            freeWorkingTrayId = true;
                            //Loader fully occupied, need to free wt position even without live objectif and bringback after and add
                            newStoringPlace = (LoaderLocation) _globalInstrument.License.LevelsInLiftCount;
                            neededInWaForFreeWtNct = _locationManager.GetNct((LoaderLocation) newStoringPlace);
                            _locationManager.BookWorkingTray(neededInWaForFreeWtNct.Id);

                            _loading.MoveNctFromSlotToWa(neededInWaForFreeWtNct.LoaderLocationId, CallingMode.Blocking, true);
                            _locationManager.UpdateMoveNct(neededInWaForFreeWtNct.Id, LoaderLocation.WorkingArea);
                        }
                    }
                    else
                    {
                        // bookedSlot holds an NCT id, and that NCT's original lift slot is reused
                        // as the storing place.
                        newStoringPlace = _locationManager.GetNct((long) bookedSlot).OriginalLiftSlotId;
                    }

                    // An untracked NCT has no record to update; a known one is marked
                    // ReturnToUserPosition from the callback passed to the loading move.
                    if (nct == null)
                    {
                        _loading.MoveNctFromInsertToOutside((LoaderLocation) newStoringPlace, CallingMode.Blocking, true);
                    }
                    else
                    {
                        _loading.MoveNctFromInsertToOutside((LoaderLocation) newStoringPlace, CallingMode.Blocking, true,
                            () =>
                            {
                                _locationManager.UpdateMoveNct(nct.Id, LoaderLocation.ReturnToUserPosition);
                            });
                    }

                    // Reverses the temporary move: the displaced NCT goes back from the working
                    // area to its slot, is recorded there, and its working-tray booking is
                    // released.
                    if (freeWorkingTrayId == true)
                    {
                        _loading.MoveNctFromWaToSlot((LoaderLocation) newStoringPlace, CallingMode.Blocking, true);
                        _locationManager.UpdateMoveNct(neededInWaForFreeWtNct.Id,
                            (LoaderLocation) newStoringPlace);
                        _locationManager.UnbookWorkingTray(neededInWaForFreeWtNct.Id);
                    }
                }
                else
                {
                    // barcodesRead is filled by the callback and checked once the move returns; if
                    // the callback never runs it stays empty and both checks below do nothing.
                    // barcodeReadChips holds, for barcode indexes 0 to 2, the chip known under the
                    // barcode read there, or null.
                    var barcodesRead = new List<string>();
                    var barcodeReadChips = new List<IChipDal?> {null, null, null};
                    _loading.MoveNctFromLoaderToOutside(nctLocation, CallingMode.Blocking, true, barcodes =>
                    {
                        // The loading move calls this with the barcodes it read; the switch below
                        // maps index 0 to NCT_1, 1 to NCT_2 and 2 to NCT_3.
                        var nctChips = _dalSupervisionFacade.GetChipsByNct(nct.Id);

                        for (var barcodeId = 0; barcodeId < barcodes.Count; barcodeId++)
                        {
                            // Empty barcodes are skipped, which leaves that entry null so the
                            // check after the move ignores it.
                            if (!string.IsNullOrEmpty(barcodes[barcodeId]))
                            {
                                barcodeReadChips[barcodeId] = _locationManager.GetChip(barcodes[barcodeId]);
                            }
                        }

                        // Each chip recorded on this NCT gets the barcode read at its original
                        // position as its unloaded barcode; a chip with any other original
                        // location stops the action with an exception.
                        foreach (var nctChip in nctChips)
                        {
                            switch (nctChip.OriginalLocation)
                            {
                                case RoboticLocation.NCT_3:
                                    _dalSupervisionFacade.SetChipUnloadedBarcodes(nctChip.BarCode, barcodes[2]);
                                    break;
                                case RoboticLocation.NCT_2:
                                    _dalSupervisionFacade.SetChipUnloadedBarcodes(nctChip.BarCode, barcodes[1]);
                                    break;
                                case RoboticLocation.NCT_1:
                                    _dalSupervisionFacade.SetChipUnloadedBarcodes(nctChip.BarCode, barcodes[0]);
                                    break;
                                default:
                                    throw new ManagedException("Original location not correct !");
                            }
                        }

                        // Once the barcodes are stored, the NCT is marked as returned to the user
                        // and taken off the eject list.
                        _locationManager.UpdateMoveNct(nct.Id, LoaderLocation.ReturnToUserPosition);

                        _locationManager.RemoveNctFromListToEject(nct.Id);

                        barcodesRead = barcodes;
                    });

                    //check read barcode against barcode in nct
                    for (var barcodeId = 0; barcodeId < barcodesRead.Count; barcodeId++)
                    {
                        // A read barcode whose chip is known must belong to this NCT and match its
                        // position: index 0 expects NCT_1, and each higher index subtracts one
                        // from that location value. Any other result raises ChipBarcodeMismatch.
                        if (!string.IsNullOrEmpty(barcodesRead[barcodeId]) && barcodeReadChips[barcodeId] != null)
                        {
                            if (barcodeReadChips[barcodeId]?.NctId == nct.Id
                                && barcodeReadChips[barcodeId].OriginalLocation ==
                                RoboticLocation.NCT_1 - barcodeId)
                            {
                                continue;
                            }
                            else
                            {
                                throw new ManagedException(ErrorCodes.ChipBarcodeMismatch,
                                    $"Software failure, invalidate all the results of the current unloaded chip and all the chips inside the instrument");
                            }
                        }
                    }

                    for (var barcodeId = 0; barcodeId < barcodesRead.Count; barcodeId++)
                    {
                        // Only an exactly empty string counts here. If bit barcodeId of
                        // ChipBarcodesReadMask is set, the error names the position: with mask 5
                        // (binary 101) and an empty barcodesRead[2], (5 >> 2) & 1 is 1, so
                        // position 3 is reported.
                        if (barcodesRead[barcodeId] == "")
                        {
                            if ((nct.ChipBarcodesReadMask >> barcodeId & 1) != 0)
                            {
                                throw new ManagedException(ErrorCodes.ChipBarcodeNotReadDuringUnloading,
                                    $"Check the presence of the chip on position {barcodeId + 1} of the unloaded NCT");
                            }
                        }
                    }
                }
            },
            new ErrorContext(ContextReference.MoveNct,
                manufacturingOrder));

            // Reloads the NCT from the data layer to get its current OriginalLiftSlotId, then
            // frees that slot's booking; an NCT that was never identified skips this.
            if (nct != null)
            {
                nct = _dalSupervisionFacade.GetNct(nct.Id);
                _locationManager.ReleaseBookedSlot(nct.OriginalLiftSlotId);
            }

            // Runs after the eject so the priority manager chooses the next request from the
            // updated locations.
            _priorityManager.DetermineNextRequestAction();

            // A missing id is traced as 0.
            EstimTimeManager.TraceWorkActionEnd(Name.ToString(), startTime, $"NctId={(nctId ?? 0)}");
            Trace.TraceInformation(
                $"Execute {Name}", $"return={ManufacturingOrderEndingState.Success}");
        return ManufacturingOrderEndingState.Success;
    }

    /// <summary>
    /// Returns true at once when the loader has no slot move to make or the NCT is at the insert
    /// position; Execute then handles those cases.
    /// </summary>
    public override bool Prerequisite(IManufacturingOrder manufacturingOrder)
    {
        // retrieves the Nct from the unload ManufacturingOrder
        var nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);

        if (nctId == null)
        {
            return true;
        }

        // find the nct by its id
        var nct = _locationManager.GetNct((long)nctId);

        if (nct == null)
        {
            return true;
        }

        if (nct.LoaderLocationId == LoaderLocation.OutOfTheMachine)
        {
            return true;
        }

        if (nct.LoaderLocationId == LoaderLocation.InsertPosition)
        {
            return true;
        }

        // For a slot NCT the insertion area must be empty, both by status and by sensor check; the
        // switch to case5B_Ejection is attempted here, and its result decides whether the order
        // may start.
        if (nct.LoaderLocationId >= LoaderLocation.Slot1 && nct.LoaderLocationId <= LoaderLocation.Slot8)
        {
            // too far from the front door to be removed now
            if (!_locationManager.IsNctNextToEject((long)nctId))
            {
                return false;
            }

            if (_loading.CurrentInsertAreaStatus == InsertAreaCase.case5_InsertionAreaEmpty
                && _loading.InsertionArea.IsInsertionAreaEmpty())
            {
                return _loading.ChangeInsertAreaStatusSafety(InsertAreaCase.case5_InsertionAreaEmpty, InsertAreaCase.case5B_Ejection);
            }
        }

        // Any other location, or a slot NCT while the insertion area is not empty, keeps the order
        // waiting.
        return false;
    }
}
