/*
 * Moves an inserted NCT from the insert position into the next loader slot and creates its chip
 * records. The NCT id and chip ids come from the order data. After checking that the NCT exists
 * and is at the insert position, the location manager picks and checks the destination slot. An
 * `ArgumentOutOfRangeException` from that choice ends the order as `Failed`. The move runs under
 * the error manager with a callback that compares the scanned plate barcodes with the order's chip
 * ids, then the new location is recorded. Chips are created for the NCT only after that block.
 */
using CommonData.Interfaces;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;
using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;
using Robotic.Loading;
using Supervision.Management.Managers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static Supervision.Management.ETA.ETAManager;

namespace Supervision.Management.WorkActions
{
    /// <summary>
    /// Manage a manufacturing order of move a NCT to loader
    /// </summary>
    public class MoveNctFromInsertToLoader : WorkActionBase
    {

        private ILocationManager _locationManager;
        private ILoading _loading;

        /// <summary>
        /// Name of work action
        /// </summary>
        public override WorkActionName Name { get; } = WorkActionName.MoveNCTFromInsertToLoader;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorManager">Error manager</param>
        /// <param name="manufacturingOrderDatasManager">The manufacturing order datas manager</param>
        /// <param name="estimTimeManager">The estim time manager</param>
        /// <param name="dalSupervisionFacade">Dal</param>
        /// <param name="locationManager">The location manager</param>
        /// <param name="loading">The loading</param>
        public MoveNctFromInsertToLoader(IErrorManager errorManager, IManufacturingOrderDatasManager manufacturingOrderDatasManager, ETA.IEstimTimeManager estimTimeManager,
            IDalSupervisionFacade dalSupervisionFacade, ILocationManager locationManager, ILoading loading)
            : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
        {
            _locationManager = locationManager;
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

                double tBegin = EstimTimeManager.TimeRef();

                var nctId = _manufacturingOrderDatasManager.GetNctId(manufacturingOrder);
                // Copied to a list because the barcode callback reads it by index, pairing each
                // scanned barcode with the chip id at the same position.
                List<string> chipsId = _manufacturingOrderDatasManager.GetChipIds(manufacturingOrder).ToList();
                // The forced cast throws `InvalidOperationException` when the order carries no NCT
                // id.
                INctDal? nct = _locationManager.GetNct((long)nctId!);

                if (nct is null)
                {
                    throw new ManagedException($"{nctId} doesn't exists !");
                }
                // Precondition: only an NCT recorded at the insert position can be loaded;
                // anything else throws before a slot is chosen.
                if (nct.LoaderLocationId != LoaderLocation.InsertPosition)
                {
                    throw new ManagedException($"{nctId} at {nct.LoaderLocationId} instead of {LoaderLocation.InsertPosition}");
                }

                LoaderLocation SlotDest;

                try
                {
                    SlotDest = _locationManager.GetNextNctLocation(nct);
                    // `OutOfTheMachine` throws `NotImplementedException`, which the catch below
                    // does not take, so it leaves the method.
                    if (SlotDest is LoaderLocation.OutOfTheMachine)
                    {
                        throw new NotImplementedException();
                    }
                }
                catch (ArgumentOutOfRangeException e) // every slot occupied
                {
                    // The full-loader case is logged and the order fails without an exception,
                    // before any motion.
                    Trace.TraceInformation(e.Message);
                    return ManufacturingOrderEndingState.Failed;
                }

                // Run before the hardware move, with the same NCT and slot that `UpdateMoveNct`
                // records afterwards.
                _locationManager.CheckMoveNct(nct.Id, SlotDest);

                _errorManager.Handle(() =>
                {
                    _loading.MoveNctFromInsertToLoader(SlotDest, CallingMode.Blocking, checkNctInserted: true, throwException: true,
                        supervisionBarcodesCheck: (barcodes) =>
                        {
                            // A position is rejected only when both the scanned barcode and the
                            // expected id are non-empty and differ. With scanned {"A","","C"} and
                            // expected {"A","B","X"}, index 0 matches, index 1 is skipped because
                            // nothing was read, and index 2 throws `NctInsertedAndReplaced`.
                            for (int i = 0; i < barcodes.Count; i++)
                                if (!string.IsNullOrEmpty(barcodes[i]) && !string.IsNullOrEmpty(chipsId[i]) && barcodes[i] != chipsId[i])
                                    throw new ManagedException(ErrorCodes.NctInsertedAndReplaced, "Chip plate replaced before loading");
                        });
                    // In the same delegate as the move, so the slot is recorded only when the
                    // loading call, including the barcode check, returns without throwing.
                    _locationManager.UpdateMoveNct(nct.Id, SlotDest);
                },
                new ErrorContext(ContextReference.MoveNct, manufacturingOrder));
                // Chip records are created only after the move block, and are linked to the NCT by
                // its id.
                _locationManager.CreateChips(chipsId, (long)nctId!);

                EstimTimeManager.TraceWorkActionEnd($"{Name}", tBegin, $"NctId={nctId}");
                Trace.TraceInformation("Execute " + Name, $"return={ManufacturingOrderEndingState.Success}");
                return ManufacturingOrderEndingState.Success;

             }
    }
}
