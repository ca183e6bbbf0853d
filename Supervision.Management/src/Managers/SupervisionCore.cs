/*
 * Queues manufacturing orders and runs them on thread-pool tasks. Each task takes the next order
 * chosen by the work action controller and marks it started. It then spawns another task, so
 * orders can run in parallel, runs the matching work action, records the ending state and spawns
 * another task. Ready, feature-available and insert-area-empty events also start tasks. A stop-all
 * fails every queued order and sets a flag. The instrument stop itself waits until no order is
 * unfinished, and a Ready state clears the flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonData.Interfaces;
using CommonDataEnumTypes;
using Robotic.Loading;


namespace Supervision.Management.Managers
{
    internal class SupervisionCore : ISupervisionCore
    {
        private readonly IActionsResolver _actionsResolver;
        private readonly IWorkActionController _workActionController;

        private readonly IManufacturingOrderTreeManager _manufacturingOrderTreeManager;
        private readonly IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
        private readonly IModuleReference _moduleReference;
        private readonly ISupervisionCanceller _supervisionCanceller;
        private readonly FeaturesManagement.IFeaturesManager _featuresManager;

        /// <summary>
        /// Orders not yet started, guarded by _key; an order leaves the list when it is picked or
        /// failed.
        /// </summary>
        private readonly List<IManufacturingOrder> _manufacturingOrders = new List<IManufacturingOrder>();
        private readonly ILoading _loading;
        private readonly object _key = new object();
        /// <summary>
        /// Set by StopAll, consumed by StopAllInstrument once nothing is unfinished, and cleared on
        /// Ready.
        /// </summary>
        private bool _stopAllRequired;
        private bool _cancelling;
        private readonly object _lockStopAllInstrument = new object();
        /// <summary>
        /// Count of ExecuteManufacturingOrder runs in progress, changed with Interlocked.
        /// </summary>
        private int _nbTasksSupervision;

        public event Action NotifyStopAll;
        public event Action NoWaitingManufacturingOrderToExecute;

        public SupervisionCore(IActionsResolver actionsResolver, IWorkActionController workActionController,
            IManufacturingOrderTreeManager manufacturingOrderTreeManager,
            IManufacturingOrderDatasManager manufacturingOrderDatasManager,
            IModuleReference moduleReference, ISupervisionCanceller supervisionCanceller,
            FeaturesManagement.IFeaturesManager featuresManager)
        {
            _actionsResolver = actionsResolver;
            _workActionController = workActionController;
            _manufacturingOrderTreeManager = manufacturingOrderTreeManager;
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _moduleReference = moduleReference;
            _supervisionCanceller = supervisionCanceller;
            _featuresManager = featuresManager;

            _moduleReference.InstrumentStateChanged +=  new Action<InstrumentState>(ModuleReference_InstrumentStateChanged);
            _moduleReference.InstrumentStopAllRequested += new Action(ModuleReference_InstrumentStopAllRequired);
            _featuresManager.NotifyFeatureAvailable += new Action(FeaturesManager_NotifyFeatureAvailable);

            // The `as` cast gives null for a module that is not ILoading, and the next line then
            // throws.
            _loading = _moduleReference.GetModule(RoboticModuleName.Loading) as ILoading;
            _loading.InsertAreaEmptyOfNct += new Action(OnInsertAreaEmptyOfNct);
        }
        ~SupervisionCore()
        {
            _moduleReference.InstrumentStateChanged -= new Action<InstrumentState>(ModuleReference_InstrumentStateChanged);
            _moduleReference.InstrumentStopAllRequested -= new Action(ModuleReference_InstrumentStopAllRequired);
            _featuresManager.NotifyFeatureAvailable -= new Action(FeaturesManager_NotifyFeatureAvailable);
            _loading.NCTRetrievedByUser -= new Action(OnInsertAreaEmptyOfNct);
        }

        /// <summary>
        /// The returned task finishes when the first spawned run ends its own order, not when every
        /// added order is done.
        /// </summary>
        public Task AddManufacturingOrders(IEnumerable<IManufacturingOrder> manufacturingOrders)
        {
            lock (_key)
            {
                _manufacturingOrders.AddRange(manufacturingOrders);
            }
            return ExecuteInTaskManufacturingOrder();
        }

        public void StopAllRobotic()
        {
            _moduleReference.StopAllRoboticModules();
        }

        /// <summary>
        /// Queued orders are failed before the flag is set. StopAllInstrument stops now only if
        /// nothing is unfinished; otherwise each finishing run retries. NotifyStopAll fires either
        /// way.
        /// </summary>
        public void StopAll()
        {
            StopAllManufacturingOrders();
            _stopAllRequired = true;
            StopAllInstrument();
            NotifyStopAll?.Invoke();
        }

        private void StopAllManufacturingOrders()
        {
            lock (_key)
            {
                foreach (IManufacturingOrder manufacturingOrder in _manufacturingOrders)
                {
                    System.Diagnostics.Trace.TraceInformation($" {nameof(StopAllManufacturingOrders)} - {manufacturingOrder}");
                    _manufacturingOrderTreeManager.UpdateStatus(manufacturingOrder, ManufacturingOrderEndingState.Failed);
                }
                // Only orders whose Status reads FAILED after the update are removed; any other
                // stays queued.
                _manufacturingOrders.RemoveAll(m => m.Status == ManufacturingOrderStatus.FAILED);
            }
        }

        private void ModuleReference_InstrumentStateChanged(InstrumentState instrumentState)
        {
            // Other states are ignored; Ready re-arms stopping and restarts scheduling.
            if (instrumentState == InstrumentState.Ready)
            {
                _stopAllRequired = false;
                _cancelling = false;
                ExecuteInTaskManufacturingOrder();
            }
        }

        private void ModuleReference_InstrumentStopAllRequired()
        {
            StopAll();
        }

        private Task ExecuteInTaskManufacturingOrder()
        {
            return Task.Run(() => ExecuteManufacturingOrder());
        }

        private void ExecuteManufacturingOrder()
        {
            // Incremented before picking, so a run that finds nothing fires
            // NoWaitingManufacturingOrderToExecute only when it is the sole run. For example,
            // alone it sees 1 and fires; with another run still working it sees 2 and stays
            // silent.
            System.Threading.Interlocked.Increment(ref _nbTasksSupervision);
            try
            {
                IManufacturingOrder manufacturingOrder = null;
                ManufacturingOrderEndingState? manufacturingOrderEndingState = null;
                try
                {
                    lock (_key)
                    {
                        manufacturingOrder = GetNextManufacturingOrderToExecute();
                        if (manufacturingOrder == null)
                        {
                            if (_nbTasksSupervision == 1)
                            {
                                System.Diagnostics.Trace.TraceInformation($"{nameof(SupervisionCore)}.{nameof(ExecuteManufacturingOrder)} - NoWaitingManufacturingOrderToExecute");
                                NoWaitingManufacturingOrderToExecute?.Invoke();
                            }
                            // Returning here still runs both finally blocks: StopAllInstrument is
                            // retried and the counter is decremented.
                            return;
                        }
                        _manufacturingOrderTreeManager.Start(manufacturingOrder);
                    }

                    // Spawned before this order executes, so another queued order can start in
                    // parallel; that task exits if none is eligible.
                    ExecuteInTaskManufacturingOrder();

                    IWorkAction workAction = _actionsResolver.GetWorkActionByName(manufacturingOrder.Nomenclature.WorkActionName);
                    // An unknown work action name leaves the ending state null, and that null is
                    // what UpdateStatus receives.
                    manufacturingOrderEndingState = workAction?.ExecuteManufacturingOrder(manufacturingOrder);
                    if (workAction != null && workAction.WaitingDuration > 0)
                    {
                        // Blocks this thread for WaitingDuration milliseconds, delaying both the
                        // status update and the next spawn.
                        System.Threading.Thread.Sleep(workAction.WaitingDuration);
                    }
                }
                catch (Exception exception)
                {
                    // Any exception, including one from picking or Start, gives Failed; if no
                    // order was picked yet, no status is recorded.
                    manufacturingOrderEndingState = ManufacturingOrderEndingState.Failed;
                    System.Diagnostics.Trace.TraceError($"{manufacturingOrder} {nameof(ExecuteManufacturingOrder)} exception", exception.Message ?? string.Empty, exception.StackTrace);
                }
                finally
                {
                    if (manufacturingOrder != null)
                    {
                        _manufacturingOrderTreeManager.UpdateStatus(manufacturingOrder, manufacturingOrderEndingState);
                        // Once this order ends, a new run picks orders that may only now be
                        // eligible.
                        ExecuteInTaskManufacturingOrder();
                    }
                    // Every run, with or without an order, retries the deferred stop.
                    StopAllInstrument();
                }
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref _nbTasksSupervision);
            }
        }
        private void FeaturesManager_NotifyFeatureAvailable()
        {
            // New features trigger scheduling only while the instrument is ready for thermocycling
            // or scanning.
            if (_moduleReference.GlobalInstrument.IsReadyForThermocycling || _moduleReference.GlobalInstrument.IsReadyForScanning)
            {
                ExecuteInTaskManufacturingOrder();
            }
        }
        private void OnInsertAreaEmptyOfNct()
        {
            ExecuteInTaskManufacturingOrder();
        }

        private IManufacturingOrder GetNextManufacturingOrderToExecute()
        {
            IManufacturingOrder? manufacturingOrder;
            // Monitor locks are re-entrant, so taking _key again while ExecuteManufacturingOrder
            // holds it is allowed.
            lock (_key)
            {
                if (_manufacturingOrders.Count == 0)
                {
                    return null;
                }
                string list = string.Empty;
                _manufacturingOrders.ForEach(mo => list += $"{mo}{Environment.NewLine}");
                System.Diagnostics.Trace.TraceInformation("Manufacturing orders list", list);
                // The controller chooses among queued orders; null means none is eligible now and
                // nothing is removed.
                manufacturingOrder = _workActionController.GetNextManufacturingOrderToExecute(_manufacturingOrders);
                if (manufacturingOrder == null)
                {
                    return null;
                }
                _manufacturingOrders.Remove(manufacturingOrder);
            }
            return manufacturingOrder;
        }

        private void StopAllInstrument()
        {
            // A separate lock keeps two finishing runs from cancelling at once.
            lock (_lockStopAllInstrument)
            {
                if (_cancelling)
                {
                    return;
                }
                // The stop proceeds only after StopAll and with zero unfinished orders. It fails
                // all chips, stops the instrument, then clears both flags.
                if (_stopAllRequired && _supervisionCanceller.ManufacturingOrdersNotFinished == 0)
                {
                    System.Diagnostics.Trace.TraceInformation($" {nameof(StopAllInstrument)}");
                    _cancelling = true;
                    _supervisionCanceller.CancelAllJobs();
                    _moduleReference.StopInstrument();
                    _cancelling = false;
                    _stopAllRequired = false;
                }
            }
        }

        public int NbManufacturingOrder(ManufacturingOrderStatus? status = null)
        {
            lock (_key)
            {
                // A null status counts the whole queue; for example, two READY and one FAILED give
                // 3 for null and 1 for FAILED.
                return status == null ? _manufacturingOrders.Count() : _manufacturingOrders.Count(mo => mo.Status == status);
            }
        }

        public bool IsManufacturingOrderNotFinished()
        {
            // This counts the data layer's orders, so running orders count too, not only queued
            // ones.
            return _supervisionCanceller.ManufacturingOrdersNotFinished > 0;
        }
    }
}
