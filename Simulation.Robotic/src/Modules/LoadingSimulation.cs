using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using CommonData.EnumTypes;
using CommonDataEnumTypes;
using CommonException;
using Robotic;
using Robotic.BoardCommunication;
using Robotic.InputOutputSensors;
using Robotic.Loading;
using Robotic.RoboticCommand;
using Simulation.Base;
using Simulation.Base.Interfaces;
using Simulation.Base.SimulationSharedObjects;

namespace Simulation.Robotic.Modules
{
    /// <summary>
    /// Decorator over the loading module. When the module is simulated, its axes, insertion area,
    /// barcode reader and insert area sensors are simulated too, so the real module logic runs on
    /// simulated parts; the moves between a loader slot and the working area can also be left to
    /// the simulation user (UserInteraction).
    /// </summary>
    public class LoadingSimulation : SimulationDecoratorBase, ILoading
    {
        private readonly ILoading _loading;
        private readonly IInputOutputSensors _inputOutputSensors;
        private readonly ISimulationLoaderUserActions _simulationLoaderUserActions;
        private readonly IRoboticCmdManager _cmdManager;

        public LoadingSimulation(ILoading loading, IInputOutputSensors inputOutputSensors,
            ISimulationLoaderUserActions simulationLoaderUserActions, IRoboticCmdManager cmdManager,
            ISimulationInvoker invoker) : base(invoker)
        {
            _loading = loading;
            _inputOutputSensors = inputOutputSensors;
            _simulationLoaderUserActions = simulationLoaderUserActions;
            _cmdManager = cmdManager;
            // With a null module nothing is wired, and most pass-through members below would throw
            // on access.
            if (_loading != null)
            {
                // The parts ask this wrapper whether the loading module is simulated; the check is
                // evaluated on each call, not captured once here.
                _loading.AxisDrivers.Lift.IsParentModuleSimulated = IsModuleInSimulationMode;
                _loading.AxisDrivers.Fork.IsParentModuleSimulated = IsModuleInSimulationMode;
                _loading.AxisDrivers.Basket.IsParentModuleSimulated = IsModuleInSimulationMode;
                _loading.InsertionArea.IsParentModuleSimulated = IsModuleInSimulationMode;
                _loading.BarcodeReader.IsParentModuleSimulated = IsModuleInSimulationMode;
                if (_inputOutputSensors != null)
                {
                    // The insert area sensors then come from the simulation user actions.
                    _inputOutputSensors.IsLoadingModuleSimulated = IsModuleInSimulationMode;
                }
                _loading.NctToRetrieveByUser += OnNctToRetrieveByUser;
            }
        }

        /// <summary>
        /// The handler is removed only when the finalizer runs, like the other decorators that
        /// subscribe in their constructor.
        /// </summary>
        ~LoadingSimulation()
        {
            if (_loading != null)
            {
                _loading.NctToRetrieveByUser -= OnNctToRetrieveByUser;
            }
        }

        #region IModuleBase implementation
        public ModuleStatus Status => _loading.Status;
        public bool IsReady => _loading.IsReady;
        public bool IsStopped => _loading.IsStopped;

        public event Action<IManagedException> NotifyFeaturesInFault
        {
            add => _loading.NotifyFeaturesInFault += value;
            remove => _loading.NotifyFeaturesInFault -= value;
        }

        /// <summary>
        /// Handlers are attached to the wrapped module, so it is the sender.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add => _loading.PropertyChanged += value;
            remove => _loading.PropertyChanged -= value;
        }

        public void CheckStatus(MethodInfo methodInfo) => _loading.CheckStatus(methodInfo);
        public void ChangeStatus(bool value, params object[] newStatus) => _loading?.ChangeStatus(value, newStatus);
        public void SetFeaturesInFault(IManagedException reason) => _loading.SetFeaturesInFault(reason);
        public void StopAll() => _loading.StopAll();

        public void Initialize()
        {
            // The board is marked disconnected in full simulation, so the real module does not home
            // its axes on the hardware.
            if (_loading != null)
            {
                IsBoardConnected = !IsModuleInSimulationMode();
            }

            RoboticManager.Execute(() => _loading.Initialize());
        }
        #endregion

        #region ILoading implementation
        public IBoardDriver LoadingBoardDriver
        {
            get => _loading.LoadingBoardDriver;
            set => _loading.LoadingBoardDriver = value;
        }

        public IInsertionArea InsertionArea
        {
            get => _loading.InsertionArea;
            set => _loading.InsertionArea = value;
        }

        public IBarcodeReader BarcodeReader
        {
            get => _loading.BarcodeReader;
            set => _loading.BarcodeReader = value;
        }

        public LoadingAxisDrivers AxisDrivers => _loading.AxisDrivers;

        public bool IsBoardConnected
        {
            get => _loading.IsBoardConnected;
            set => _loading.IsBoardConnected = value;
        }

        public Func<CommonDataEnumTypes.InstrumentMode> InstrumentMode
        {
            get => _loading.InstrumentMode;
            set => _loading.InstrumentMode = value;
        }

        public InsertAreaCase CurrentInsertAreaStatus => _loading.CurrentInsertAreaStatus;

        public bool NctInsertionAvailable
        {
            get => _loading.NctInsertionAvailable;
            set => _loading.NctInsertionAvailable = value;
        }

        /// <summary>
        /// Subscriptions are dropped silently when no real module exists, unlike the other events,
        /// which need one.
        /// </summary>
        public event Action<IManagedException> ManagedExceptionOccured
        {
            add
            {
                if (_loading != null)
                    _loading.ManagedExceptionOccured += value;
            }
            remove
            {
                if (_loading != null)
                    _loading.ManagedExceptionOccured -= value;
            }
        }

        /// <summary>
        /// The module's events are raised by the wrapped module, whose polling reads the simulated
        /// sensors when the module is simulated.
        /// </summary>
        public event Action<List<string>> NCTInserted
        {
            add => _loading.NCTInserted += value;
            remove => _loading.NCTInserted -= value;
        }

        public event Action<LoaderLocation> NctLoadedInTheLift
        {
            add => _loading.NctLoadedInTheLift += value;
            remove => _loading.NctLoadedInTheLift -= value;
        }

        public event Action InsertAreaEmptyOfNct
        {
            add => _loading.InsertAreaEmptyOfNct += value;
            remove => _loading.InsertAreaEmptyOfNct -= value;
        }

        public event Action NCTRetrievedByUser
        {
            add => _loading.NCTRetrievedByUser += value;
            remove => _loading.NCTRetrievedByUser -= value;
        }

        public event Action NctPushBackInLoadingArea
        {
            add => _loading.NctPushBackInLoadingArea += value;
            remove => _loading.NctPushBackInLoadingArea -= value;
        }

        public event Action NctToRetrieveByUser
        {
            add => _loading.NctToRetrieveByUser += value;
            remove => _loading.NctToRetrieveByUser -= value;
        }

        public event Action<bool> NctBadInsertion
        {
            add => _loading.NctBadInsertion += value;
            remove => _loading.NctBadInsertion -= value;
        }

        public event Action<List<string>> ReadBarcodes
        {
            add => _loading.ReadBarcodes += value;
            remove => _loading.ReadBarcodes -= value;
        }

        public void SaveLiftLocationInParameters(LiftLocation location) => _loading.SaveLiftLocationInParameters(location);
        public void SaveForkLocationInParameters(ForkLocation location) => _loading.SaveForkLocationInParameters(location);
        public void SaveBasketLocationInParameters(BasketLocation location) => _loading.SaveBasketLocationInParameters(location);

        /// <summary>
        /// With UserInteraction the simulation user moves the NCT from the slot to the working area
        /// instead of the module.
        /// </summary>
        public IRoboticCmd MoveNctFromSlotToWa(LoaderLocation slot, CallingMode mode, bool throwException)
        {
            return SimulateMethod(
                () => RoboticManager.Execute<IRoboticCmd>(() => _loading.MoveNctFromSlotToWa(slot, mode, throwException)),
                (SimulationReference.UserInteraction, () => UserMovesNct(() => _simulationLoaderUserActions.NotifyUserMoveNCTFromLoaderToWt(slot), mode, throwException)));
        }

        /// <summary>
        /// With UserInteraction the simulation user moves the NCT from the working area back to the
        /// slot instead of the module.
        /// </summary>
        public IRoboticCmd MoveNctFromWaToSlot(LoaderLocation slot, CallingMode mode, bool throwException)
        {
            return SimulateMethod(
                () => RoboticManager.Execute<IRoboticCmd>(() => _loading.MoveNctFromWaToSlot(slot, mode, throwException)),
                (SimulationReference.UserInteraction, () => UserMovesNct(() => _simulationLoaderUserActions.NotifyUserMoveNCTFromWtToLoader(slot), mode, throwException)));
        }

        public IRoboticCmd MoveNctFromInsertToLoader(LoaderLocation slot, CallingMode mode, bool checkNctInserted, bool throwException, Action<List<string>>? supervisionBarcodesCheck = null)
        {
            return RoboticManager.Execute<IRoboticCmd>(() => _loading.MoveNctFromInsertToLoader(slot, mode, checkNctInserted, throwException, supervisionBarcodesCheck));
        }

        public IRoboticCmd MoveNctFromLoaderToOutside(LoaderLocation slot, CallingMode mode, bool throwException, Action<List<string>>? supervisionDbUpdate = null)
        {
            return RoboticManager.Execute<IRoboticCmd>(() => _loading.MoveNctFromLoaderToOutside(slot, mode, throwException, supervisionDbUpdate));
        }

        public IRoboticCmd MoveNctFromInsertToOutside(LoaderLocation slot, CallingMode mode, bool throwException, Action? supervisionDbUpdate = null)
        {
            return RoboticManager.Execute<IRoboticCmd>(() => _loading.MoveNctFromInsertToOutside(slot, mode, throwException, supervisionDbUpdate));
        }

        public IRoboticCmd MoveNCTFromLoaderToEjectNctBehind(CallingMode mode, bool throwException)
        {
            return RoboticManager.Execute<IRoboticCmd>(() => _loading.MoveNCTFromLoaderToEjectNctBehind(mode, throwException));
        }

        public IRoboticCmd UnclampNctAndMoveForkBack(CallingMode mode, LoaderLocation slot, bool throwException)
        {
            return RoboticManager.Execute<IRoboticCmd>(() => _loading.UnclampNctAndMoveForkBack(mode, slot, throwException));
        }

        public IRoboticCmd MoveNctClampedFromInsertToLoader(LoaderLocation slot, CallingMode mode, bool throwException)
        {
            return RoboticManager.Execute<IRoboticCmd>(() => _loading.MoveNctClampedFromInsertToLoader(slot, mode, throwException));
        }

        public bool IsBasketAtWorkingAreaPosition() => _loading.IsBasketAtWorkingAreaPosition();

        public (bool NctInserted, bool BasketInFrontOfSlot1, bool BasketInFrontOfSlot2, bool BasketInFrontOfSlot3,
            bool BasketInLoadingPosition, bool BasketInOpticalMeasurementPosition) GetSensorStates()
        {
            return _loading.GetSensorStates();
        }

        /// <summary>
        /// The real call always reports false (the wrapped module's own method only throws); only
        /// the SimulationON branch reports true.
        /// </summary>
        public bool LoadingModule_Simulation()
        {
            return SimulateMethod(() => false, (SimulationReference.SimulationON, () => true));
        }

        public IRoboticCmd WaitEndCmd(IRoboticCmd cmd, int timeout, bool throwException = false)
        {
            return RoboticManager.Execute<IRoboticCmd>(() => _loading.WaitEndCmd(cmd, timeout, throwException));
        }

        public void StopMonitoring() => _loading.StopMonitoring();
        public void StartMonitoring() => _loading.StartMonitoring();
        public void CleanupCurrentInsertAreaStatus() => _loading.CleanupCurrentInsertAreaStatus();
        public bool ChangeInsertAreaStatusSafety(InsertAreaCase oldValue, InsertAreaCase newValue) => _loading.ChangeInsertAreaStatusSafety(oldValue, newValue);
        public InsertAreaCase GetCaseDependingOfSensorsStatus() => _loading.GetCaseDependingOfSensorsStatus();
        public void InsertedNctRemoved() => _loading.InsertedNctRemoved();
        public void LoadParameters() => _loading.LoadParameters();
        public void ExportLoadingParameters(string filename) => _loading.ExportLoadingParameters(filename);
        public void ImportLoadingParameters(string filename) => _loading.ImportLoadingParameters(filename);
        #endregion

        #region Private methods
        /// <summary>
        /// With no wrapped module this is always false, so the parts keep their own behaviour.
        /// </summary>
        private bool IsModuleInSimulationMode() => _loading != null && LoadingModule_Simulation();

        /// <summary>
        /// Asks the simulation user to move the NCT and blocks the command until the user releases
        /// the loader step (LoaderNextStep of the simulation server). The event is reset before the
        /// user is asked, so a release left from an earlier step cannot let this one through.
        /// </summary>
        private IRoboticCmd UserMovesNct(Action notifyUser, CallingMode mode, bool throwException)
        {
            return _cmdManager.RunCmd(() =>
            {
                Trace.TraceInformation("User Interaction Simulated Method of the loading module");
                _simulationLoaderUserActions.LoaderResetEvent.Reset();
                notifyUser();
                _simulationLoaderUserActions.LoaderResetEvent.WaitOne();
            }, mode, throwException);
        }

        /// <summary>
        /// In simulation, the simulation user is the one who retrieves or pushes back the NCT.
        /// </summary>
        private void OnNctToRetrieveByUser()
        {
            if (IsModuleInSimulationMode())
            {
                _simulationLoaderUserActions.NotifyUserToRetrieveOrPushBackNCT();
            }
        }
        #endregion
    }
}
