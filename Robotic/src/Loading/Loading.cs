/*
 * Moves chip plates (NCT) between an insertion area, eight numbered lift slots and a working area,
 * using three axes (lift, fork and basket), and tracks the insertion area with a background state
 * machine. StartMonitoring runs InsertAreaPolling on a task. The loop reads sensors through the
 * insertion area and I/O sensor objects, reports area states to the IMF object and raises the
 * public events. Motion commands run through the command manager and hand the loop new states by
 * writing currentInsertAreaStatus. Each command checks axis preconditions, claims
 * _movementInLoadingInProgress so loader moves cannot overlap, and releases the flag in a finally
 * block.
 */
using CommonData.EnumTypes;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using DalFacade.Library.Interfaces;
using Parameters.Interface;
using Robotic.BoardCommunication;
using Robotic.IMF;
using Robotic.InputOutputSensors;
using Robotic.RoboticCommand;
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CommonData.EnumTypes;

namespace Robotic.Loading
{
    /// <summary>
    /// Module for the loader hardware: it owns the three axis drivers and the insertion-area state,
    /// and exposes motion commands that return IRoboticCmd objects from the base class's
    /// CommandManager.
    /// </summary>
    public class Loading : ModuleBase, ILoading
    {
        /// <summary>
        /// Insertion-area sensor logic; the constructor points its Module back at this instance,
        /// and both the polling loop and the motion commands query it.
        /// </summary>
        private IInsertionArea _insertionArea;
        public IBoardDriver LoadingBoardDriver
        {
            get { return _loadingBoardDriver; }
            set { _loadingBoardDriver = value; }
        }
        public LoadingAxisDrivers AxisDrivers
        {
            get { return _axisDrivers; }
        }
        /// <summary>
        /// Initialize only homes the axes while this is true; the constructor sets it to true.
        /// </summary>
        public bool IsBoardConnected { get; set; }
        public IAxisDriverFactory AxisDriverFactory { get; set; }
        public IInsertionArea InsertionArea
        {
            get { return _insertionArea; }
            set { _insertionArea = value; }
        }

        /// <summary>
        /// Supplies the raw internal, flap and external sensor values and the pressure board driver
        /// that the polling loop waits for.
        /// </summary>
        private IInputOutputSensors _inputOutputSensors;
        private IBarcodeReader _barcodeReader;
        /// <summary>
        /// Receives an ImfEvent through SetAreasStates whenever the polling loop sees a case that
        /// differs from the last one it reported.
        /// </summary>
        private IIMF _imf;
        /// <summary>
        /// Stores the flag read and cleared by Initialize to decide whether the home-sensor
        /// prerequisites are checked.
        /// </summary>
        private IDalRoboticFacade _dalRoboticFacade;
        public IBarcodeReader BarcodeReader
        {
            get { return _barcodeReader; }
            set { _barcodeReader = value; }
        }

        public bool NctInsertionAvailable
        {
            get { return _nctInsertionAvailable; }
            set { _nctInsertionAvailable = value; }
        }

        /// <summary>
        /// Raised by the polling loop with the barcodes read when a plate is seen fully inserted
        /// while insertion is allowed.
        /// </summary>
        public event Action<List<string>> NCTInserted;
        /// <summary>
        /// Raised by the polling loop one pass after a load command sets case4C, carrying the slot
        /// the command stored in _slotLoadedInTheLift.
        /// </summary>
        public event Action<LoaderLocation> NctLoadedInTheLift;
        /// <summary>
        /// Raised when the loop passes through case5P, and also when the area empties again after a
        /// non-plate presence set logOutOfNct.
        /// </summary>
        public event Action InsertAreaEmptyOfNct;
        public event Action NCTRetrievedByUser;
        public event Action NctPushBackInLoadingArea;
        public event Action NctToRetrieveByUser;
        /// <summary>
        /// Raised with true when the state enters Case9_BadNctInserted and with false when it
        /// leaves it; the currentInsertAreaStatus setter is the only place that raises it.
        /// </summary>
        public event Action<bool> NctBadInsertion;
        public event Action<List<string>> ReadBarcodes;

        /// <summary>
        /// Raised by NotifyException when the polling task faults with a managed exception, either
        /// directly or as its inner exception.
        /// </summary>
        public event Action<IManagedException> ManagedExceptionOccured;

        private ILoadingPositions _positions;
        /// <summary>
        /// Created anew by each StartMonitoring; cancelling it ends the polling loop at its next
        /// check.
        /// </summary>
        private CancellationTokenSource _monitoringInsertAreaToken;
        /// <summary>
        /// Holds the continuation returned by ContinueWith, not the polling task itself; null means
        /// monitoring is not started.
        /// </summary>
        private Task _monitoringInsertAreaTask;
        /// <summary>
        /// Held for one whole polling pass and by ChangeInsertAreaStatusSafety, so a
        /// compare-and-set never interleaves with a pass of the state machine.
        /// </summary>
        private object _lockInsertAreaPoll = new object();
        private LoadingAxisDrivers _axisDrivers = new LoadingAxisDrivers();
        /// <summary>
        /// When false, the loop in case5 ignores a newly inserted plate; UnclampNctAndMoveForkBack
        /// clears it and only the public setter sets it again.
        /// </summary>
        private bool _nctInsertionAvailable = true;
        private object _lockMovementInLoadingInProgress = new object();
        /// <summary>
        /// Set under _lockMovementInLoadingInProgress by every motion command before it moves an
        /// axis, and cleared in its finally block; a second command that finds it set throws
        /// SoftwareErrorLoader instead of moving.
        /// </summary>
        private bool _movementInLoadingInProgress;
        private IBoardDriver _loadingBoardDriver;

        /// <summary>
        /// Name prefixes that select which adjustable parameters are exported and which imported
        /// parameters are kept.
        /// </summary>
        private List<String> paramsListForImportExport = new List<String> { "Loading." };
        private InsertAreaCase _currentInsertAreaStatus;
        /// <summary>
        /// Written by the load commands just before they set case4C, so the polling loop reads the
        /// right slot when it raises NctLoadedInTheLift.
        /// </summary>
        private LoaderLocation _slotLoadedInTheLift;

        /// <summary>
        /// Private state used by the polling loop and the commands. The polling loop and
        /// ChangeInsertAreaStatusSafety write it under _lockInsertAreaPoll; the motion commands,
        /// CleanupCurrentInsertAreaStatus and InsertedNctRemoved assign it directly.
        /// </summary>
        private InsertAreaCase currentInsertAreaStatus
        {
            get
            {
                return _currentInsertAreaStatus;
            }
            set
            {
                Trace.TraceInformation($"Task {nameof(InsertAreaPolling)} - CurrentInsertAreaCase:{_currentInsertAreaStatus} to newCase:{value}");
                // Only a change into or out of Case9 fires NctBadInsertion; setting Case9 again
                // while already in Case9, or moving between two other cases, raises nothing.
                if (_currentInsertAreaStatus == InsertAreaCase.Case9_BadNctInserted && value != InsertAreaCase.Case9_BadNctInserted)
                {
                    NctBadInsertion?.Invoke(false);
                }

                if (_currentInsertAreaStatus != InsertAreaCase.Case9_BadNctInserted && value == InsertAreaCase.Case9_BadNctInserted)
                {
                    NctBadInsertion?.Invoke(true);
                }
                _currentInsertAreaStatus = value;
            }
        }

        public InsertAreaCase CurrentInsertAreaStatus
        {
            get { return _currentInsertAreaStatus; }
        }

        public ILoadingPositions Positions
        {
            get { return _positions; }
        }

        #region Constructor
        /// <summary>
        /// Wires the collaborators and points the insertion area and barcode reader back at this
        /// module. It takes one driver per axis from the factory. Neither parameters nor monitoring
        /// are started here: LoadParameters, Initialize and StartMonitoring are separate calls.
        /// </summary>
        public Loading(IInsertionArea insertionArea,
                   ILoadingPositions loadingPosition,
                   IBarcodeReader barcodeReader,
                   IAxisDriverFactory axisDriverFactory,
                   IIMF imf,
                   IParametersManager parameterManager,
                   IRoboticCmdManager cmdManager,
                   IInputOutputSensors inputOutputSensors,
                   IDalRoboticFacade dalRoboticFacade
                    )
            : base(parameterManager, cmdManager)
        {
            _insertionArea = insertionArea;
            _inputOutputSensors = inputOutputSensors;
            _barcodeReader = barcodeReader;
            _imf = imf;
            _dalRoboticFacade = dalRoboticFacade;

            AxisDriverFactory = axisDriverFactory;
            _positions = loadingPosition;
            _insertionArea.Module = this;
            _barcodeReader.Module = this;

            IsBoardConnected = true;
            // Driver objects are fetched once here; the LoadingAxisDrivers container keeps them
            // for the lifetime of the module.
            AxisDrivers.Lift = AxisDriverFactory.AxisDriver(RoboticAxisID.LoadingAxisLift);
            AxisDrivers.Fork = AxisDriverFactory.AxisDriver(RoboticAxisID.LoadingAxisFork);
            AxisDrivers.Basket = AxisDriverFactory.AxisDriver(RoboticAxisID.LoadingAxisBasket);
            _monitoringInsertAreaTask = null;
        }

        /// <summary>
        /// Cancels the polling token if monitoring was ever started, so the polling loop stops at
        /// its next cancellation check.
        /// </summary>
        ~Loading()
        {
            _monitoringInsertAreaToken?.Cancel();
        }

        /// <summary>
        /// Configures the lift, fork and basket drivers in that order by setting their conversion
        /// values and error code bases, then loading their axis parameters.
        /// </summary>
        public void LoadParameters()
        {
            SetLiftAxisConfig();
            SetForkAxisConfig();
            SetBasketAxisConfig();
        }

        #endregion

        #region IModuleBase
        /// <summary>
        /// Homes the three axes and leaves the lift at the Slot1 height. The order matters: the
        /// fork is homed first and blocking, then the basket homes without blocking while the lift
        /// homes blocking, and the basket is awaited last. The lift is then sent to Slot1 with the
        /// low profile. The status becomes Initialized even when IsBoardConnected is false and no
        /// axis moved.
        /// </summary>
        public override void Initialize()
        {
            Trace.TraceInformation("Loading.Initialize - Start");

            base.Initialize();
            if (IsBoardConnected)
            {
                // The home-sensor prerequisite is only enforced when the DAL flag is false; when
                // the flag is true the check is skipped for this run.
                if (!_dalRoboticFacade.GetFlagLM())
                {
                    if (!AxisDrivers.Basket.HomeSensorActive() || !AxisDrivers.Fork.HomeSensorActive())
                    {
                        Trace.TraceError($"The initial conditions to allow initialization of the Loading Module are not met. " +
                            $"Basket HomeSensorActive: {AxisDrivers.Basket.HomeSensorActive()}, " +
                            $"Fork HomeSensorActive: {AxisDrivers.Fork.HomeSensorActive()}");
                        // Thrown before any axis moves, so a failed check leaves the axes where
                        // they were and the flag unchanged.
                        throw new ManagedException(ErrorCodes.LoadingInitializationPrerequisitesNotMet, "Loading module initialization impossible");
                    }
                }
                // The flag is cleared on every connected initialization, so the next one enforces
                // the prerequisite unless something sets the flag again.
                _dalRoboticFacade.SetFlagLM(false);

                AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.InitMovement);
                // The fork homes alone and to completion before the basket or lift move.
                AxisDrivers.Fork.HomeSearch(CallingMode.Blocking);

                AxisDrivers.Basket.SetAccDecSpeedMPS(MovementSet.InitMovement);
                AxisDrivers.Basket.HomeSearch(CallingMode.Nonblocking);

                AxisDrivers.Lift.SetAccDecSpeedMPS(MovementSet.InitMovement);
                AxisDrivers.Lift.HomeSearch(CallingMode.Blocking);

                // Waits with no timeout (-1) for the basket homing that was started without
                // blocking.
                AxisDrivers.Basket.WaitEndCmd(-1);

                AxisDrivers.Lift.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                // GoToLiftTopPosition throws if the fork or basket home sensor is not active, so
                // it must come after both homings have ended.
                GoToLiftTopPosition();
            }

            ChangeStatus(false, ModuleStatus.Initialized);

            Trace.TraceInformation("Loading.Initialize - End");
        }

        /// <summary>
        /// Lift conversion values are set before LoadAxisParameters runs; the driver's Module is
        /// assigned last.
        /// </summary>
        private void SetLiftAxisConfig()
        {
            // Unit conversion pair for the lift: 15875 per mm against 1000000 full steps, with 128
            // microsteps.
            AxisDrivers.Lift.UnitConversionMMValue = 15875;
            AxisDrivers.Lift.UnitConversionFullStepValue = 1000000;
            AxisDrivers.Lift.MicrostepsValue = 128;
            AxisDrivers.Lift.ErrorCodeBase = ErrorCodes.BaseErrorAxisLift;

            AxisDrivers.Lift.LoadAxisParameters();
            AxisDrivers.Lift.Module = this;
        }

        /// <summary>
        /// Basket uses the same conversion constants as the fork but its own error code base.
        /// </summary>
        private void SetBasketAxisConfig()
        {
            AxisDrivers.Basket.UnitConversionMMValue = 254;
            AxisDrivers.Basket.UnitConversionFullStepValue = 10000;
            AxisDrivers.Basket.MicrostepsValue = 128;
            AxisDrivers.Basket.ErrorCodeBase = ErrorCodes.BaseErrorAxisBasket;

            AxisDrivers.Basket.LoadAxisParameters();
            AxisDrivers.Basket.Module = this;
        }

        private void SetForkAxisConfig()
        {
            AxisDrivers.Fork.UnitConversionMMValue = 254;
            AxisDrivers.Fork.UnitConversionFullStepValue = 10000;
            AxisDrivers.Fork.MicrostepsValue = 128;
            AxisDrivers.Fork.ErrorCodeBase = ErrorCodes.BaseErrorAxisFork;

            AxisDrivers.Fork.LoadAxisParameters();
            AxisDrivers.Fork.Module = this;

        }
        #endregion

        #region Private methods
        /// <summary>
        /// State machine for the insertion area, run on the monitoring task until the token is
        /// cancelled. Each pass takes _lockInsertAreaPoll and acts on the current case. A case that
        /// reaches a `continue` leaves the lock and goes straight to the next pass with no sleep.
        /// The other cases end with a sleep of pollDelay, normally 250 ms, 200 ms on the first
        /// pass, or 20 ms after a case asked for a fast recheck.
        /// </summary>
        private void InsertAreaPolling(CancellationToken token)
        {
            Trace.TraceInformation("InsertAreaPolling - Start Monitoring");

            // Set when something other than a plate or an unknown object occupies the area; raises
            // InsertAreaEmptyOfNct once the area reads empty again.
            bool logOutOfNct = false;
            int pollDelay = 200;    // 200mS at first pass
            currentInsertAreaStatus = InsertAreaCase.Unknow;

            // Last case reported to the IMF object; comparing against it sends one SetAreasStates
            // per change of case rather than one per pass.
            InsertAreaCase previousCase = InsertAreaCase.Unknow;


            // Sensors cannot be read until the pressure board driver is assigned. The loop spins
            // every 50 ms, with no timeout; a stop ends it by cancelling the task.
            while (_inputOutputSensors.LoadingPressureBoardDriver == null)
            {
                //wait for loading board driver object to be assign.
                token.ThrowIfCancellationRequested();
                // A cancellation here throws OperationCanceledException with the task's own token,
                // which ends the task as Canceled, not Faulted, so the fault continuation does not
                // run.
                Thread.Sleep(50);
            }
            // Takes one sensor reading before the first pass.
            _inputOutputSensors.ReadInsertAreaAndDoorSensors(true);

            // Cancellation is only checked here, between passes; a pass already inside the lock
            // finishes first.
            while (!token.IsCancellationRequested)
            {
                lock (_lockInsertAreaPoll)
                {
                    try
                    {
                        switch (currentInsertAreaStatus)
                        {
                            // Both the bad-object case and the unknown case are re-derived from
                            // sensors on every pass; a changed result is handled at once through
                            // continue, and an unchanged one waits a full poll.
                            case InsertAreaCase.Case9_BadNctInserted:
                            case InsertAreaCase.Unknow:
                                InsertAreaCase newCase = GetCaseDependingOfSensorsStatus();
                                if (newCase != currentInsertAreaStatus)
                                {
                                    currentInsertAreaStatus = newCase;
                                    continue;
                                }
                                break;
                            // Transient case: reports the empty area, moves to case5, raises
                            // InsertAreaEmptyOfNct and resets logOutOfNct, then handles case5 in
                            // the next pass with no sleep. Because previousCase becomes case5P
                            // first, case5 sends InsertAreaEmpty a second time.
                            case InsertAreaCase.case5P_InsertionAreaEmpty:
                                if (currentInsertAreaStatus != previousCase)
                                {
                                    previousCase = currentInsertAreaStatus;
                                    _imf.SetAreasStates(ImfEvent.InsertAreaEmpty);
                                }
                                currentInsertAreaStatus = InsertAreaCase.case5_InsertionAreaEmpty;
                                InsertAreaEmptyOfNct?.Invoke();
                                logOutOfNct = false;
                                continue;

                            // Resting state for an empty area, waiting for a plate. The branches
                            // run in priority order: an accepted plate first, then an unknown
                            // object, then a non-empty area, then the return to empty after such
                            // an occupancy.
                            case InsertAreaCase.case5_InsertionAreaEmpty:
                                if (currentInsertAreaStatus != previousCase)
                                {
                                    previousCase = currentInsertAreaStatus;
                                    _imf.SetAreasStates(ImfEvent.InsertAreaEmpty);
                                }

                                // Both conditions are needed: a plate present while
                                // NctInsertionAvailable is false leaves the state in case5 and
                                // falls through none of the later branches.
                                if ((_insertionArea.IsNctInserted()) && _nctInsertionAvailable)
                                {
                                    // Barcodes are read on the transition to NctInInsertionArea,
                                    // before the state moves on, so a failed read leaves the area
                                    // empty and the next pass reads again. NctInInsertionArea stays
                                    // put until a command changes it.
                                    List<string> barcodes = _barcodeReader.ReadBarcodes();
                                    // The state is set to case4 only after ReadBarcodes returns,
                                    // and the event fires after the IMF report.
                                    currentInsertAreaStatus = InsertAreaCase.case4_NctInserted;
                                    if (currentInsertAreaStatus != previousCase)
                                    {
                                        previousCase = currentInsertAreaStatus;
                                        _imf.SetAreasStates(ImfEvent.NctFullyInserted);
                                    }
                                    NCTInserted?.Invoke(barcodes);
                                }
                                else if (_insertionArea.IsUnknownObjectInserted())
                                {
                                    currentInsertAreaStatus = InsertAreaCase.Case9_BadNctInserted;
                                }
                                else if (!_insertionArea.IsInsertionAreaEmpty())
                                {
                                    // Marks an occupied area that is neither a full plate nor an
                                    // unknown object, so the later empty reading can raise
                                    // InsertAreaEmptyOfNct.
                                    logOutOfNct = true;
                                }
                                else if (logOutOfNct)
                                {
                                    InsertAreaEmptyOfNct?.Invoke();
                                    logOutOfNct = false;
                                }
                                break;
                            // Set by the eject commands while the fork carries the plate out; the
                            // loop only reports it and waits for the command to move on.
                            case InsertAreaCase.case5B_Ejection:
                                if (currentInsertAreaStatus != previousCase)
                                {
                                    previousCase = currentInsertAreaStatus;
                                    _imf.SetAreasStates(ImfEvent.NctUnloading);
                                }
                                break;
                            // Flap-outside eject waiting for the fork to clear. A false internal
                            // sensor moves the state to Case8B. While the sensor stays true, the
                            // next pass runs after 20 ms instead of 250 ms.
                            case InsertAreaCase.case5C_WaitForkBack:
                                if (currentInsertAreaStatus != previousCase)
                                {
                                    previousCase = currentInsertAreaStatus;
                                    _imf.SetAreasStates(ImfEvent.NctRetrieving);
                                }
                                // Refreshes the sensor values before InternalSensor is read.
                                _inputOutputSensors.ReadInsertAreaAndDoorSensors(true);
                                if (!_inputOutputSensors.InternalSensor)
                                {
                                    currentInsertAreaStatus = InsertAreaCase.Case8B_NctInRetrievePositionWithFlapOutside;
                                }
                                else
                                {
                                    pollDelay = 20;
                                }
                                break;
                            // Plate fully inserted and waiting for a load command; the loop only
                            // reports the state.
                            case InsertAreaCase.case4_NctInserted:
                                if (currentInsertAreaStatus != previousCase)
                                {
                                    previousCase = currentInsertAreaStatus;
                                    _imf.SetAreasStates(ImfEvent.NctFullyInserted);
                                }
                                break;
                            // Set by MoveNctFromInsertToLoader while the plate is loaded; reported
                            // only.
                            case InsertAreaCase.case4B_LoadingInLiftInProgress:
                                if (currentInsertAreaStatus != previousCase)
                                {
                                    previousCase = currentInsertAreaStatus;
                                    _imf.SetAreasStates(ImfEvent.NctLoading);
                                }
                                break;
                            // Load finished: the area counts as empty again through case5P, and
                            // the event carries the slot the command stored before setting case4C.
                            case InsertAreaCase.case4C_NctLoadedInTheLift:
                                currentInsertAreaStatus = InsertAreaCase.case5P_InsertionAreaEmpty;
                                NctLoadedInTheLift?.Invoke(_slotLoadedInTheLift);
                                continue;

                            // Flap-inside eject in progress, set by MoveNctFromInsertToOutside;
                            // reported only.
                            case InsertAreaCase.case4E_ReturnToRetrieveWithFlapInsideInProgress:
                                if (currentInsertAreaStatus != previousCase)
                                {
                                    previousCase = currentInsertAreaStatus;
                                    _imf.SetAreasStates(ImfEvent.NctUnloading);
                                }
                                break;

                            // Flap-inside counterpart of case5C: a false internal sensor leads to
                            // Case2B, otherwise the next check comes after 20 ms.
                            case InsertAreaCase.Case4F_WaitForkBack:
                                if (currentInsertAreaStatus != previousCase)
                                {
                                    previousCase = currentInsertAreaStatus;
                                    _imf.SetAreasStates(ImfEvent.NctRetrieving);
                                }
                                _inputOutputSensors.ReadInsertAreaAndDoorSensors(true);
                                if (!_inputOutputSensors.InternalSensor)
                                {
                                    currentInsertAreaStatus = InsertAreaCase.Case2B_NctInRetrievePositionWithFlapInside;
                                }
                                else
                                {
                                    pollDelay = 20;
                                }
                                break;

                            // Set by InsertedNctRemoved; returns to the empty resting state, and
                            // the short delay makes the next pass come after 20 ms.
                            case InsertAreaCase.Case4G_NctRemoved:
                                //wait for Unload requested
                                currentInsertAreaStatus = InsertAreaCase.case5_InsertionAreaEmpty;
                                pollDelay = 20;
                                break;

                            // One-pass case that tells listeners the plate can be taken, then
                            // waits in Case2.
                            case InsertAreaCase.Case2B_NctInRetrievePositionWithFlapInside:
                                if (currentInsertAreaStatus != previousCase)
                                {
                                    previousCase = currentInsertAreaStatus;
                                    _imf.SetAreasStates(ImfEvent.NctRetrieving);
                                }

                                currentInsertAreaStatus = InsertAreaCase.Case2_NctInRetrievePositionWithFlapInside;
                                NctToRetrieveByUser?.Invoke();
                                continue;
                            // Waits for the user. A plate read as fully inserted or an empty area
                            // both end in case5P with NCTRetrievedByUser; only the inserted path
                            // skips the sleep.
                            case InsertAreaCase.Case2_NctInRetrievePositionWithFlapInside:
                                if (currentInsertAreaStatus != previousCase)
                                {
                                    previousCase = currentInsertAreaStatus;
                                    _imf.SetAreasStates(ImfEvent.NctRetrieving);
                                }
                                if (_insertionArea.IsNctInserted())
                                {
                                    currentInsertAreaStatus = InsertAreaCase.case5P_InsertionAreaEmpty;
                                    NCTRetrievedByUser?.Invoke();
                                    continue;
                                }
                                if (_insertionArea.IsInsertionAreaEmpty())
                                {
                                    currentInsertAreaStatus = InsertAreaCase.case5P_InsertionAreaEmpty;
                                    NCTRetrievedByUser?.Invoke();
                                }
                                break;

                            // One-pass case for the flap-outside path, mirroring Case2B.
                            case InsertAreaCase.Case8B_NctInRetrievePositionWithFlapOutside:
                                //check that nct is extracted by user
                                if (currentInsertAreaStatus != previousCase)
                                {
                                    previousCase = currentInsertAreaStatus;
                                    _imf.SetAreasStates(ImfEvent.NctRetrieving);
                                }
                                
                                currentInsertAreaStatus = InsertAreaCase.Case8_NctInRetrievePositionWithFlapOutside;
                                NctToRetrieveByUser?.Invoke();
                                continue;
                            
                            // Both checks run in the same pass. When the second also holds, it
                            // overrides the Case6 just set, so NctPushBackInLoadingArea and
                            // NCTRetrievedByUser can both fire in one pass.
                            case InsertAreaCase.Case8_NctInRetrievePositionWithFlapOutside:
                                if (currentInsertAreaStatus != previousCase)
                                {
                                    previousCase = currentInsertAreaStatus;
                                    _imf.SetAreasStates(ImfEvent.NctRetrieving);
                                }
                                if (_insertionArea.IsNctInInsertionAreaWithFlapOutside())
                                {
                                    currentInsertAreaStatus = InsertAreaCase.Case6_NctInInsertionAreaWithFlapOutside;
                                    NctPushBackInLoadingArea?.Invoke();
                                }
                                if (_insertionArea.IsInsertionAreaEmpty() || _insertionArea.IsNctInserted())
                                {
                                    currentInsertAreaStatus = InsertAreaCase.case5P_InsertionAreaEmpty;
                                    NCTRetrievedByUser?.Invoke();
                                }
                                break;
                            // Neither case has a sensor exit here. The state changes only through
                            // a command, ChangeInsertAreaStatusSafety or
                            // CleanupCurrentInsertAreaStatus.
                            case InsertAreaCase.Case6_NctInInsertionAreaWithFlapOutside:
                            case InsertAreaCase.Case10_TwoNctInserted:
                                if (currentInsertAreaStatus != previousCase)
                                {
                                    previousCase = currentInsertAreaStatus;
                                    _imf.SetAreasStates(ImfEvent.NctRetrieving);
                                }
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing pass (for example a barcode read that throws) is logged and
                        // the loop keeps running with the state it had before the exception.
                        Trace.TraceError("Loading.InsertAreaPolling Error", e.Message);
                    }
                }
                // Sleeps outside the lock, so commands calling ChangeInsertAreaStatusSafety can
                // take it between passes.
                Thread.Sleep(pollDelay);
                // Any 20 ms request lasts for one sleep only; the next pass resets to 250 ms
                // unless a case sets 20 again.
                pollDelay = 250;
            }
        }

        /// <summary>
        /// Compare-and-set on the insertion-area state under the polling lock. It returns false and
        /// leaves the state alone when it no longer equals oldValue. For example, asking
        /// (case4_NctInserted, X) after the loop has already moved to another case returns false.
        /// </summary>
        public bool ChangeInsertAreaStatusSafety(InsertAreaCase oldValue, InsertAreaCase newValue)
        {
            lock(_lockInsertAreaPoll)
            {
                if (CurrentInsertAreaStatus == oldValue)
                {
                    currentInsertAreaStatus = newValue;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Maps loader slots 1 to 8 one-to-one onto lift positions; any other value throws
        /// SoftwareErrorLiftLoader. The commands call it inside their command body, except
        /// UnclampNctAndMoveForkBack and MoveNctClampedFromInsertToLoader, which call it before
        /// queuing, so the error reaches their caller directly.
        /// </summary>
        private LiftLocation ConvertLoaderLocationToLiftLocation(LoaderLocation from)
        {
            switch (from)
            {
                case LoaderLocation.Slot1:
                    return LiftLocation.Slot1;

                case LoaderLocation.Slot2:
                    return LiftLocation.Slot2;

                case LoaderLocation.Slot3:
                    return LiftLocation.Slot3;

                case LoaderLocation.Slot4:
                    return LiftLocation.Slot4;

                case LoaderLocation.Slot5:
                    return LiftLocation.Slot5;

                case LoaderLocation.Slot6:
                    return LiftLocation.Slot6;

                case LoaderLocation.Slot7:
                    return LiftLocation.Slot7;

                case LoaderLocation.Slot8:
                    return LiftLocation.Slot8;

                default:
                    throw new ManagedException(ErrorCodes.SoftwareErrorLiftLoader, $"{"Impossible to move lift on specific location"}: {from}");
            }
        }

        #region Location teach UI parameters Save 
        /// <summary>
        /// Teach helper: stores the lift's current measured position, in mm, as the parameter for
        /// the given location.
        /// </summary>
        public void SaveLiftLocationInParameters(LiftLocation location)
        {
            _positions.Lift[location].SaveParam(AxisDrivers.Lift.GetPositionMm());
        }

        /// <summary>
        /// Stores the fork's current position for the location; only the Y0_Home location also
        /// reloads the fork axis parameters.
        /// </summary>
        public void SaveForkLocationInParameters(ForkLocation location)
        {
            _positions.Fork[location].SaveParam(AxisDrivers.Fork.GetPositionMm());
            if (location == ForkLocation.Y0_Home)
            {
                AxisDrivers.Fork.LoadAxisParameters(); // Home position is a safety position in loading but could be changed thru UI
            }
        }
        public void SaveBasketLocationInParameters(BasketLocation location)
        {
            _positions.Basket[location].SaveParam(AxisDrivers.Basket.GetPositionMm());
        }
        #endregion Location teach UI parameters Save 
        #region motion primitives
        /// <summary>
        /// Only accepted while the module is READY, per the attribute.
        /// </summary>
        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd MoveNctFromSlotToWa(LoaderLocation slot, CallingMode mode, bool throwException)
        {
            Trace.TraceInformation("Loading.MoveNctFromSlotToWa", $"From Slot: {slot}");

            IRoboticCmd cmdMove = CommandManager.RunCmd(() =>
            {
                // An invalid slot throws here, before the movement flag is claimed, so the flag
                // stays free.
                LiftLocation slotPosition = ConvertLoaderLocationToLiftLocation(slot);

                // Both position checks also require IsReady, and they run before the flag is
                // taken, so a failed check never leaves the loader locked.
                if (!IsForkAtHomePosition())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorForkLoader, "Fork not at home position");
                }

                if (!IsBasketAtWorkingAreaPosition())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorBasketLoader, "Basket not at home position");
                }

                // Test-and-set under the lock; the finally block below clears the flag without the
                // lock once the move ends or throws.
                lock (_lockMovementInLoadingInProgress)
                {
                    if (_movementInLoadingInProgress)
                    {
                        throw new ManagedException(ErrorCodes.SoftwareErrorLoader, "A movement in the loader is already in progress");
                    }
                    _movementInLoadingInProgress = true;
                }

                try
                {
                    AxisDrivers.Basket.SetAccDecSpeedMPS(MovementSet.Fork_190_190);
                    // Basket and lift start together without blocking; each is awaited next with
                    // no timeout.
                    IRoboticCmd cmdMvtBasket = AxisDrivers.Basket.AbsoluteMoveMm(_positions.Basket[BasketLocation.Z1_WaitingPosition].Value, CallingMode.Nonblocking, false);

                    AxisDrivers.Lift.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec); // Lm038
                    // The lift stops below the slot by DistanceLiftForkUpDown. For example, a slot
                    // at 120.0 mm with a distance of 5.0 mm gives 115.0 mm, so the fork can pass
                    // under the plate.
                    IRoboticCmd cmdMvtLift = AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[slotPosition].Value - _positions.Lift.DistanceLiftForkUpDown, CallingMode.Nonblocking, false);

                    cmdMvtBasket = CommandManager.WaitEndCmd(cmdMvtBasket, -1);
                    cmdMvtLift = CommandManager.WaitEndCmd(cmdMvtLift, -1);
                    // Errors from the two parallel moves are combined: both failing gives an
                    // AggregateException of the two, and one failing rethrows that one's
                    // exception. No later move runs.
                    if (cmdMvtBasket.IsTerminatedWithError || cmdMvtLift.IsTerminatedWithError)
                    {
                        if (cmdMvtBasket.IsTerminatedWithError && cmdMvtLift.IsTerminatedWithError)
                        {
                            AggregateException e = new AggregateException(cmdMvtBasket.Exception, cmdMvtLift.Exception);
                            throw e;
                        }
                        else if (cmdMvtBasket.IsTerminatedWithError)
                        {
                            throw cmdMvtBasket.Exception;
                        }
                        else if (cmdMvtLift.IsTerminatedWithError)
                        {
                            throw cmdMvtLift.Exception;
                        }
                    }

                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_190_190);    // Move faster to prevent NCT to fall when moving from slot to WA
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y4_GrabNctInsideLift].Value);

                    // Raising the lift to the slot height lifts the plate onto the fork before the
                    // fork withdraws.
                    AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[slotPosition].Value);


                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);      // Speed and acc/dec down to release NCT (delicate landing)
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y0_Home].Value);
                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                    // After returning home, the fork goes to Y5 to pull the plate toward the
                    // basket; the basket then returns to Z0.
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y5_PullNctToBasket].Value);

                    AxisDrivers.Basket.SetAccDecSpeedMPS(MovementSet.Fork_190_190);
                    AxisDrivers.Basket.AbsoluteMoveMm(_positions.Basket[BasketLocation.Z0_WorkingArea].Value);

                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_190_190);
                    // The fork's return home is started without blocking; WaitEndCmd below waits
                    // for it after the lift goes to Slot1.
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y0_Home].Value, CallingMode.Nonblocking);

                    //Need to set these, because they are changed in HomeSearch in the morning or after an initialization
                    GoToLiftTopPosition();
                    AxisDrivers.Fork.WaitEndCmd();
                }
                finally
                {
                    _movementInLoadingInProgress = false;
                }
            });

            if (mode == CallingMode.Nonblocking)
            {
                return cmdMove;
            }

            return CommandManager.WaitEndCmd(cmdMove, -1, throwException);
        }

        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd MoveNctFromWaToSlot(LoaderLocation slot, CallingMode mode, bool throwException)
        {
            Trace.TraceInformation("Loading.MoveNctFromWaToSlot", $"To Slot: {slot}");

            IRoboticCmd cmdMove = CommandManager.RunCmd(() =>
            {
                LiftLocation slotPosition = ConvertLoaderLocationToLiftLocation(slot);

                if (!IsForkAtHomePosition())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorForkLoader, "Fork not at home position");
                }

                if (!IsBasketAtWorkingAreaPosition())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorBasketLoader, "Basket not at home position");
                }

                lock (_lockMovementInLoadingInProgress)
                {
                    if (_movementInLoadingInProgress)
                    {
                        throw new ManagedException(ErrorCodes.SoftwareErrorLoader, "A movement in the loader is already in progress");
                    }
                    _movementInLoadingInProgress = true;
                }

                try
                {
                    // Go to Slot by lifting up
                    AxisDrivers.Lift.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                    AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[slotPosition].Value);

                    // Go to foot of the tray
                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_190_190);  // To prevent NCT to fall when moving from WA to slot 
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y5_PullNctToBasket].Value);

                    AxisDrivers.Basket.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                    AxisDrivers.Basket.AbsoluteMoveMm(_positions.Basket[BasketLocation.Z1_WaitingPosition].Value);

                    // prepare the positionning of the NCT on the slot by putting the fork to the end of the slot
                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y6_UnloadClampedNctToLift].Value);

                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                    // Backs the fork off by OffsetRelease from Y6 before the lift lowers. For
                    // example, Y6 at 80.0 mm with an offset of 2.0 mm gives 78.0 mm.
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y6_UnloadClampedNctToLift].Value - _positions.Fork.OffsetRelease);

                    // move down the lift
                    AxisDrivers.Lift.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                    // Lowering by DistanceLiftForkUpDown leaves the plate in the slot and frees
                    // the fork.
                    AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[slotPosition].Value - _positions.Lift.DistanceLiftForkUpDown);

                    // getout of the NCT
                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_190_190); // Imperative speed to prevent NCT to fall
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y0_Home].Value);
                    AxisDrivers.Lift.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                    AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[slotPosition].Value);

                    AxisDrivers.Basket.SetAccDecSpeedMPS(MovementSet.Fork_190_190);
                    AxisDrivers.Basket.AbsoluteMoveMm(_positions.Basket[BasketLocation.Z0_WorkingArea].Value);
                    GoToLiftTopPosition();
                }
                finally
                {
                    _movementInLoadingInProgress = false;
                }
            });

            if (mode == CallingMode.Nonblocking)
            {
                return cmdMove;
            }

            return CommandManager.WaitEndCmd(cmdMove, -1, throwException);
        }

        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd MoveNctFromInsertToLoader(LoaderLocation slot, CallingMode mode, bool checkNctInserted, bool throwException, Action<List<string>> supervisionBarcodesCheck = null)
        {
            Trace.TraceInformation("Loading.MoveNctFromInsertToLoader", $"To Slot: {slot}");

            IRoboticCmd cmdMove = CommandManager.RunCmd(() =>
            {
                LiftLocation slotPosition = ConvertLoaderLocationToLiftLocation(slot);

                if (!IsForkAtHomePosition())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorForkLoader, "Fork not at home position");
                }

                if (!IsBasketAtWorkingAreaPosition())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorBasketLoader, "Basket not at home position");
                }

                lock (_lockMovementInLoadingInProgress)
                {
                    if (_movementInLoadingInProgress)
                    {
                        throw new ManagedException(ErrorCodes.SoftwareErrorLoader, "A movement in the loader is already in progress");
                    }
                    _movementInLoadingInProgress = true;
                }

                try
                {
                    // Set inside the try after the flag is claimed, so the polling loop reports
                    // NctLoading for the whole move.
                    currentInsertAreaStatus = InsertAreaCase.case4B_LoadingInLiftInProgress;
                    // 1 - Go to Slot by lifting up
                    AxisDrivers.Lift.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                    AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[slotPosition].Value);


                    // 2 - place "fork tough" at the bottom of the tray for secured loading
                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_190_190);
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y1_BeforeGrabNctInsideInsertArea].Value);

                    // 3 - move up the lift to load NCT
                    AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[slotPosition].Value + _positions.Lift.DistanceLiftForkUpDown);

                    // 4 - Put the fork into the NCT, underneath
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y2_GrabNctInsideInsertArea].Value);

                    // 5 - lower the lift
                    AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[slotPosition].Value);

                    // 5 bis - Check NCT Inserted
                    if (checkNctInserted)
                    {
                        // Checked only after the fork is under the plate and the lift is back at
                        // the slot, so a plate pulled out during the first moves is caught before
                        // it is drawn in.
                        if (!_insertionArea.IsNctInserted())
                        {
                            throw new ManagedException(ErrorCodes.NctRemovedAfterLoadingRequest, "Chip plate removed before loading");
                        }

                        // read barcode
                        List<string> barcodes = _barcodeReader.ReadBarcodes();

                        // call studyservice barcode validation
                        supervisionBarcodesCheck?.Invoke(barcodes); // this line will throw an exception if the validation request was not accepted
                    }

                    // 6 - ;oad NCT, basket out.
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y3_PullNctFromInsertAreaToLift].Value);

                    // Sensors are refreshed after the pull so FlapSensor reflects the area with
                    // the plate drawn out.
                    _inputOutputSensors.ReadInsertAreaAndDoorSensors(true);

                    // InstrumentMode is invoked here, so it must be assigned before this point. In
                    // User mode, a flap sensor still false after the pull means a second plate is
                    // present. The state becomes Case10 and the throw stops the move with the fork
                    // at Y3.
                    if (InstrumentMode() == CommonDataEnumTypes.InstrumentMode.User && !_inputOutputSensors.FlapSensor)
                    {
                        currentInsertAreaStatus = InsertAreaCase.Case10_TwoNctInserted;
                        throw new ManagedException(ErrorCodes.TwoNctInsertedAtSameTime, "2 Chip plates inserted at the same time");
                    }
                    else
                    {
                        // In other cases, the fork advances by OffsetRelease past Y3 before the
                        // lift lowers.
                        AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y3_PullNctFromInsertAreaToLift].Value + _positions.Fork.OffsetRelease);
                    }

                    // move down the lift
                    AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[slotPosition].Value - _positions.Lift.DistanceLiftForkUpDown);

                    // move fork back to "parking" position
                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_190_190); // need to be faster to prevent NCT to fall
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y0_Home].Value);

                    //Need to set these, because they are changed in HomeSearch in the morning or after an initialization
                    GoToLiftTopPosition();

                    // The slot is stored before case4C is set, because the polling loop reads it
                    // as soon as it sees case4C.
                    _slotLoadedInTheLift = slot;
                    currentInsertAreaStatus = InsertAreaCase.case4C_NctLoadedInTheLift;
                }
                finally
                {
                    _movementInLoadingInProgress = false;
                }
            });

            if (mode == CallingMode.Nonblocking)
            {
                return cmdMove;
            }

            return CommandManager.WaitEndCmd(cmdMove, -1, throwException);
        }

        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd MoveNctFromLoaderToOutside(LoaderLocation slot, CallingMode mode, bool throwException, Action<List<string>> supervisionDbUpdate = null)
        {
            Trace.TraceInformation("Loading.MoveNctFromLoaderToOutside", $"From Position: {slot}");

            IRoboticCmd cmdMove = CommandManager.RunCmd(() =>
            {
                LiftLocation slotPosition = ConvertLoaderLocationToLiftLocation(slot);

                if (!IsForkAtHomePosition())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorForkLoader, "Fork not at home position");
                }

                if (!IsBasketAtWorkingAreaPosition())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorBasketLoader, "Basket not at home position");
                }

                lock (_lockMovementInLoadingInProgress)
                {
                    if (_movementInLoadingInProgress)
                    {
                        throw new ManagedException(ErrorCodes.SoftwareErrorLoader, "A movement in the loader is already in progress");
                    }
                    _movementInLoadingInProgress = true;
                }

                try
                {
                    // Reported by the loop as NctUnloading until case5C is set.
                    currentInsertAreaStatus = InsertAreaCase.case5B_Ejection;
                    // Go to Slot by lifting up
                    AxisDrivers.Lift.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                    AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[slotPosition].Value);


                    // place "fork tough" underneath NCT
                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y7_BarCodePosition].Value);

                    // read the NCT barcode
                    List<string> barcodes = _barcodeReader.ReadBarcodes();

                    // go to davit position to distribute Nct
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y8_RetreiveNctPosition].Value);
                    
                    // Runs before ReadBarcodes; an exception from it ends the command before the
                    // event and before the fork returns.
                    supervisionDbUpdate?.Invoke(barcodes);

                    ReadBarcodes?.Invoke(barcodes);

                    // push on NCT to eject it from the tray
                    currentInsertAreaStatus = InsertAreaCase.case5C_WaitForkBack;

                    // move fork back to "parking" position
                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_190_190);
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y0_Home].Value);

                    // move lift back to top position (for safety)
                    GoToLiftTopPosition();

                    // If the state is still case5C after the fork and lift are back, it is
                    // re-derived from sensors. An error is logged only when the monitoring task is
                    // running, since the loop should have moved the state by then. Simulated
                    // modules skip this.
                    if (!_insertionArea.IsParentModuleSimulated() && currentInsertAreaStatus == InsertAreaCase.case5C_WaitForkBack)
                    {
                        if (IsMonitoringRunning())
                        {
                            Trace.TraceError($"currentInsertAreaStatus == {InsertAreaCase.case5C_WaitForkBack}. {System.Environment.StackTrace}");
                        }
                        currentInsertAreaStatus = GetCaseDependingOfSensorsStatus();
                    }

                }
                finally
                {
                    _movementInLoadingInProgress = false;
                }
            });

            if (mode == CallingMode.Nonblocking)
            {
                return cmdMove;
            }

            return CommandManager.WaitEndCmd(cmdMove, -1, throwException);
        }

        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd MoveNctFromInsertToOutside(LoaderLocation slot, CallingMode mode, bool throwException, Action supervisionDbUpdate = null)
        {
            Trace.TraceInformation("Loading.MoveNctFromInsertToOutside");

            IRoboticCmd cmdMove = CommandManager.RunCmd(() =>
            {
                LiftLocation slotPosition = ConvertLoaderLocationToLiftLocation(slot);

                if (!IsForkAtHomePosition())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorForkLoader, "Fork not at home position");
                }

                if (!IsBasketAtWorkingAreaPosition())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorBasketLoader, "Basket not at home position");
                }

                lock (_lockMovementInLoadingInProgress)
                {
                    if (_movementInLoadingInProgress)
                    {
                        throw new ManagedException(ErrorCodes.SoftwareErrorLoader, "A movement in the loader is already in progress");
                    }
                    _movementInLoadingInProgress = true;
                }

                try
                {
                    if (!_inputOutputSensors.FlapSensor)
                    {
                        currentInsertAreaStatus = InsertAreaCase.case4E_ReturnToRetrieveWithFlapInsideInProgress;
                    }
                    else
                    {
                        currentInsertAreaStatus = InsertAreaCase.case5B_Ejection;
                    }

                    // move lift up
                    AxisDrivers.Lift.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                    AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[slotPosition].Value);

                    // move fork at davit position to distribute Nct
                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y8_RetreiveNctPosition].Value);


                    // The optional callback runs with the fork at Y8 and before the wait state is
                    // set; an exception from it ends the command with the state at 4E or 5B.
                    supervisionDbUpdate?.Invoke();

                    // Read again rather than reusing the first check, so the wait state can differ
                    // from the path chosen at the start.
                    if (!_inputOutputSensors.FlapSensor)
                    {
                        currentInsertAreaStatus = InsertAreaCase.Case4F_WaitForkBack;
                    }
                    else
                    {
                        currentInsertAreaStatus = InsertAreaCase.case5C_WaitForkBack;
                    }

                    // move fork back to "parking" position
                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_190_190);
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y0_Home].Value);

                    // move lift back to top position (for safety)
                    GoToLiftTopPosition();
                    // Same sensor re-derivation as in MoveNctFromLoaderToOutside, applied when
                    // either wait state remains after the fork has returned.
                    if (!_insertionArea.IsParentModuleSimulated())
                    {
                        if ((currentInsertAreaStatus == InsertAreaCase.Case4F_WaitForkBack) || (currentInsertAreaStatus == InsertAreaCase.case5C_WaitForkBack))
                        {
                            if (IsMonitoringRunning())
                            {
                                Trace.TraceError($"currentInsertAreaStatus == {currentInsertAreaStatus}. {System.Environment.StackTrace}");
                            }
                            currentInsertAreaStatus = GetCaseDependingOfSensorsStatus();
                        }
                    }
                }
                finally
                {
                    _movementInLoadingInProgress = false;
                }
            });

            if (mode == CallingMode.Nonblocking)
            {
                return cmdMove;
            }

            return CommandManager.WaitEndCmd(cmdMove, -1, throwException);
        }

        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd MoveNCTFromLoaderToEjectNctBehind(CallingMode mode, bool throwException)
        {
            Trace.TraceInformation("Loading.MoveNCTFromLoaderToEjectNctBehind");

            IRoboticCmd cmdMove = CommandManager.RunCmd(() =>
            {                        
                if(!AxisDrivers.Fork.IsParentModuleSimulated() && IsForkAtHomePosition())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorForkLoader, "Fork at home position for $MoveNCTFromLoaderToEjectNctBehind");
                }

                lock (_lockMovementInLoadingInProgress)
                {
                    if (_movementInLoadingInProgress)
                    {
                        throw new ManagedException(ErrorCodes.SoftwareErrorLoader, "A movement in the loader is already in progress");
                    }
                    _movementInLoadingInProgress = true;
                }

                try
                {
                    currentInsertAreaStatus = InsertAreaCase.Case10_TwoNctInserted;
                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                    // The lift is not moved and not sent to the top here; the fork stays at Y11
                    // when the command ends.
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y11_EjectSecondNCT].Value);
                }
                finally
                {
                    _movementInLoadingInProgress = false;
                }
            });

            if (mode == CallingMode.Nonblocking)
            {
                return cmdMove;
            }
            return CommandManager.WaitEndCmd(cmdMove, -1, throwException);
        }

        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd UnclampNctAndMoveForkBack(CallingMode mode, LoaderLocation slot, bool throwException)
        {
            Trace.TraceInformation("Loading.UnclampNctAndMoveForkBack");

            NctInsertionAvailable = false;

            // Converted before queuing, so an invalid slot throws to the caller with
            // NctInsertionAvailable already false.
            LiftLocation slotPosition = ConvertLoaderLocationToLiftLocation(slot);
                
            IRoboticCmd cmdMove = CommandManager.RunCmd(() =>
            {
                // Fork away from home is the precondition here: the fork is expected to still be
                // under the clamped plate.
                if (!AxisDrivers.Fork.IsParentModuleSimulated() && IsForkAtHomePosition())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorForkLoader, "Fork at home position for $UnclampNctAndMoveForkBack");
                }

                lock (_lockMovementInLoadingInProgress)
                {
                    if (_movementInLoadingInProgress)
                    {
                        throw new ManagedException(ErrorCodes.SoftwareErrorLoader, "A movement in the loader is already in progress");
                    }
                    _movementInLoadingInProgress = true;
                }

                try
                {
                    // Lift up by DistanceLiftForkUpDown and fork back to Y1 free the plate. The
                    // lift then returns to the slot height before the fork goes home.
                    AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[slotPosition].Value + _positions.Lift.DistanceLiftForkUpDown);
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y1_BeforeGrabNctInsideInsertArea].Value);

                    AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[slotPosition].Value);
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y0_Home].Value);
                    
                }
                finally
                {
                    _movementInLoadingInProgress = false;
                }
                });

            if (mode == CallingMode.Nonblocking)
            {
                return cmdMove;
            }
            return CommandManager.WaitEndCmd(cmdMove, -1, throwException); } 
        #endregion motion primitives

        #region SpecificMethods for IT Instrument
        /// <summary>
        ///  5ter : Translate the basket to the insert area and Move the NCT up from the clamping position
        ///         Read the insert area sensors to ensure it's ok. Must return in the NCT kit with one of these : NctInsertionAreaAndNctInserted, UnkownObjectInserted
        ///         In case of external operation between step 5ter & 5 the NCT can be retrieved by the user. This function allow to continue the INOK process.  
        /// </summary>
        /// <param name="slot">Lifting area which needs to be clamped</param>
        /// <param name="mode">Sync or Async</param>
        /// <param name="throwException">separate flags used and combined</param>
        /// <returns></returns>
        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd MoveNctClampedFromInsertToLoader(LoaderLocation slot, CallingMode mode, bool throwException)
        {
            Trace.TraceInformation("Loading.MoveNctClampedFromInsertToLoader");

            // Converted before queuing, so an invalid slot throws to the caller rather than inside
            // the command.
            LiftLocation slotPosition = ConvertLoaderLocationToLiftLocation(slot);
                
            IRoboticCmd cmdMove = CommandManager.RunCmd(() =>
            {
                // Requires the fork away from home (unless simulated), because this resumes a load
                // whose fork is still engaged in the insertion area.
                if (!AxisDrivers.Fork.IsParentModuleSimulated() && IsForkAtHomePosition())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorForkLoader, "Fork at home position for $MoveNctClampedFromInsertToLoader");
                }

                lock (_lockMovementInLoadingInProgress)
                {
                    if (_movementInLoadingInProgress)
                    {
                        throw new ManagedException(ErrorCodes.SoftwareErrorLoader, "A movement in the loader is already in progress");
                    }
                    _movementInLoadingInProgress = true;
                }

                try
                {
                    AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                    // Uses the low profile for the pull, then the same double-insertion check as
                    // MoveNctFromInsertToLoader.
                    AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y3_PullNctFromInsertAreaToLift].Value);

                    _inputOutputSensors.ReadInsertAreaAndDoorSensors(true);

                    if (InstrumentMode() == CommonDataEnumTypes.InstrumentMode.User && !_inputOutputSensors.FlapSensor)
                    {
                        currentInsertAreaStatus = InsertAreaCase.Case10_TwoNctInserted;
                        throw new ManagedException(ErrorCodes.TwoNctInsertedAtSameTime, "2 Chip plates inserted at the same time");
                    }
                    else
                    {
                        AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y3_PullNctFromInsertAreaToLift].Value + _positions.Fork.OffsetRelease);

                        AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[slotPosition].Value - _positions.Lift.DistanceLiftForkUpDown);
                        AxisDrivers.Fork.SetAccDecSpeedMPS(MovementSet.Fork_190_190);
                        AxisDrivers.Fork.AbsoluteMoveMm(_positions.Fork[ForkLocation.Y0_Home].Value);

                        //Need to set these, because they are changed in HomeSearch in the morning or after an initialization
                        GoToLiftTopPosition();
                        // As in the full load, the slot is stored before case4C so the loop raises
                        // NctLoadedInTheLift with it.
                        _slotLoadedInTheLift = slot;
                        currentInsertAreaStatus = InsertAreaCase.case4C_NctLoadedInTheLift;
                    }
                }
                finally
                {
                    _movementInLoadingInProgress = false;
                }
            });

            if (mode == CallingMode.Nonblocking)
            {
                return cmdMove;
            }

            return CommandManager.WaitEndCmd(cmdMove, -1, throwException);
        }

        /// <summary>
        /// True only when the module reports ready and the basket home sensor is active; the motion
        /// commands treat basket home as being at the working area.
        /// </summary>
        public bool IsBasketAtWorkingAreaPosition()
        {
            return IsReady && AxisDrivers.Basket.HomeSensorActive();
        }

        /// <summary>
        /// Fork home requires both the ready status and the home sensor; GoToLiftTopPosition checks
        /// the sensor alone.
        /// </summary>
        private bool IsForkAtHomePosition()
        {
            return IsReady && AxisDrivers.Fork.HomeSensorActive();
        }

        /// <summary>
        /// Returns, in order, the lift, basket and fork home sensors and then the internal, flap
        /// and external area sensors, after one sensor read with argument false.
        /// </summary>
        public (bool, bool, bool, bool, bool, bool) GetSensorStates()
        {
            _inputOutputSensors.ReadInsertAreaAndDoorSensors(false);
            return (_axisDrivers.Lift.HomeSensorActive(), _axisDrivers.Basket.HomeSensorActive(), _axisDrivers.Fork.HomeSensorActive(),
                    _inputOutputSensors.InternalSensor, _inputOutputSensors.FlapSensor,_inputOutputSensors.ExternalSensor);   //Sensor of loader module
        }

        public bool LoadingModule_Simulation()
        {
            // is the ITLoader module simulated ?
            throw new NotImplementedException("LoadingModule_Simulation : function should only be used for simulation setting");
        }

        /// <summary>
        /// Wait for the command to end (with or without timeout) and return the command (finished)
        /// </summary>
        /// <param name="cmd">The command to wait for its end</param>
        /// <param name="timeout">Timeout, or -1 for infinite timeout (operation will end only when execution has ended)</param>
        /// <returns>The command finished (same command passed into parameters)</returns>
        public IRoboticCmd WaitEndCmd(IRoboticCmd cmd, int timeout, bool throwException = false)
        {
            // Passes straight through to the command manager; -1 waits with no timeout.
            return CommandManager.WaitEndCmd(cmd, timeout, throwException);
        }

        #endregion SpecificMethods for IT Instrument

        /// <summary>
        /// Cancels the polling token, waits up to 2000 ms for the stored task, disposes it and
        /// always clears the reference so StartMonitoring can run again. The stored task is the
        /// fault continuation, which ends canceled when polling does not fault. Any exception from
        /// Wait or Dispose is swallowed by the empty catch.
        /// </summary>
        public void StopMonitoring()
        {
            try
            {
                _monitoringInsertAreaToken?.Cancel();
                _monitoringInsertAreaTask?.Wait(2000);
                _monitoringInsertAreaTask?.Dispose();
            }
            catch
            {
            }
            finally
            {
                _monitoringInsertAreaTask = null;
                Trace.TraceInformation("Loading - StopMonitoring");
            }
        }

        /// <summary>
        /// Starts polling only when no task is stored; a second call just logs a warning. The state
        /// is reset to Unknow on the task before polling begins. If polling faults, the
        /// continuation logs, reports the innermost exception through NotifyException and calls
        /// StopMonitoring.
        /// </summary>
        public void StartMonitoring()
        {
            if (_monitoringInsertAreaTask == null)
            {
                Trace.TraceInformation("Loading - StartMonitoring");
                _monitoringInsertAreaToken = new CancellationTokenSource();
                CancellationToken token = _monitoringInsertAreaToken.Token;
                // The token passed to Task.Run also keeps the body from starting if it is
                // cancelled first.
                _monitoringInsertAreaTask = Task.Run(() =>
                {
                    currentInsertAreaStatus = InsertAreaCase.Unknow;
                    InsertAreaPolling(token);
                },
                token)
                .ContinueWith(t =>
                {
                    Trace.TraceWarning("InsertAreaPolling - Stop Monitoring");
                    NotifyException(t.Exception?.GetBaseException());
                    StopMonitoring();
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            else
            {
                Trace.TraceWarning("Trying to start Loading insert area monitoring when task is already started!");
            }
        }

        /// <summary>
        /// Running means a task reference exists and its token has not been cancelled; after
        /// StopMonitoring the reference is null.
        /// </summary>
        private bool IsMonitoringRunning()
        {
            return (_monitoringInsertAreaTask != null && !_monitoringInsertAreaToken.IsCancellationRequested);
        }

        /// <summary>
        /// Moves the lift to the Slot1 height, which the commands use as the top position. It runs
        /// as its own command, even when called from inside another command body. It waits with no
        /// timeout and passes true for throwException. It refuses to move unless the fork and
        /// basket home sensors are active; unlike IsForkAtHomePosition, it does not also require
        /// IsReady.
        /// </summary>
        private IRoboticCmd GoToLiftTopPosition()
        {
            Trace.TraceInformation("Loading.GoToLiftTopPosition");

            IRoboticCmd cmdMove = CommandManager.RunCmd(() =>
            {
                if (!AxisDrivers.Fork.HomeSensorActive())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorForkLoader, "Fork not at home position");
                }

                if (!AxisDrivers.Basket.HomeSensorActive())
                {
                    throw new ManagedException(ErrorCodes.SoftwareErrorBasketLoader, "Basket not at home position");
                }

                AxisDrivers.Lift.SetAccDecSpeedMPS(MovementSet.Fork_LowAccDec);
                AxisDrivers.Lift.AbsoluteMoveMm(_positions.Lift[LiftLocation.Slot1].Value);
                });

            return CommandManager.WaitEndCmd(cmdMove, -1, true);
        }

        /// <summary>
        /// Replaces the current state with one derived from the sensors through the private setter,
        /// which raises NctBadInsertion when Case9 is entered or left.
        /// </summary>
        public void CleanupCurrentInsertAreaStatus()
        {
            currentInsertAreaStatus = GetCaseDependingOfSensorsStatus();
        }

        /// <summary>
        /// Maps one fresh sensor read to an area case; the first matching check wins. An empty area
        /// and a fully inserted plate both map to case5P. The polling loop then passes through
        /// case5, where a plate still present is picked up and its barcodes read. Nothing matching
        /// gives Unknow, which the loop re-derives every pass.
        /// </summary>
        public InsertAreaCase GetCaseDependingOfSensorsStatus()
        {
            _inputOutputSensors.ReadInsertAreaAndDoorSensors(true);
            if (_insertionArea.IsInsertionAreaEmpty())  // Insert area Empty and Internal Door Open Sensor is TRUE
            {
                return InsertAreaCase.case5P_InsertionAreaEmpty;
            }
            else if (_insertionArea.IsNctInserted())   // Insert area OK : Nct present with out flap inside and internal door close
            {
                return InsertAreaCase.case5P_InsertionAreaEmpty;
            }
            else if (_insertionArea.IsNctInRetrievePositionWithFlapInside())     // User extraction in progress : Nct out from install area W Flap inside
            {
                return InsertAreaCase.Case2_NctInRetrievePositionWithFlapInside;
            }
            else if (_insertionArea.IsNctInRetrievePositionWithFlapOutside())   // User extraction in progress : Nct out from install area W Flap out
            {
                return InsertAreaCase.Case8_NctInRetrievePositionWithFlapOutside;
            }
            else if (_insertionArea.IsNctInInsertionAreaWithFlapOutside())  // Insert are nok because NCT in insertion are W/o flap inside 
            {
                // Plate in the area with the flap outside is folded into the flap-outside
                // retrieval case.
                return InsertAreaCase.Case8_NctInRetrievePositionWithFlapOutside;    // tak the same case as retrieval case
            }
            else if (_insertionArea.IsUnknownObjectInserted())    // Insert are nok because something else inserted instead of plate (big or small barcode)
            {
                return InsertAreaCase.Case9_BadNctInserted;
            }
            else
            {
                return InsertAreaCase.Unknow;
            }
        }

        #region ExportImport
        /// <summary>
        /// Collects the adjustable parameters for each name in paramsListForImportExport and throws
        /// if none are found. It writes their serialized bytes to the file, which
        /// File.WriteAllBytes creates or overwrites.
        /// </summary>
        public void ExportLoadingParameters(string filename)
        {
            List<IParameter> parameters = new List<IParameter>();
            foreach (string paramModuleName in paramsListForImportExport)
            {
                List<IParameter> paramList = ParametersManager.GetAdjustableParametersList(paramModuleName);
                parameters.AddRange(paramList);
            }

            if (parameters.Count <= 0)
            {
                throw new ManagedException("No loading parameters found!");
            }

            byte[] serializedParameters = ParametersManager.GetSerializedParameters(parameters);
            File.WriteAllBytes(filename, serializedParameters);
        }
        #endregion

        /// <summary>
        /// Loads parameters from a file written by ExportLoadingParameters. It rejects data whose
        /// recomputed hash key differs from the stored key. It keeps only adjustable parameters
        /// whose names start with a listed prefix and applies them. It then refreshes the stored
        /// positions.
        /// </summary>
        public void ImportLoadingParameters(string filename)
        {
            byte[] serializedParam = File.ReadAllBytes(filename);

            (List<IParameter> parameters, string key) = ParametersManager.ParseJsonData(serializedParam);
            List<IParameter> deserializedParameters = parameters;
            // The hash covers every parsed parameter, so the check runs before filtering and a
            // file with any altered entry is refused.
            if (ParametersManager.ComputeHashKey(deserializedParameters) != key)
            {
                throw new ManagedException(ErrorCodes.LoadedCorruptedParameters, "Instrument parameters are corrupted");
            }

            // filter to keep the only loading parameters.
            List<IParameter> onlyLoadingParams = deserializedParameters.FindAll(
                delegate (IParameter a)
                {
                    return paramsListForImportExport.Any(x => a.Name.StartsWith(x)) && a.Kind == ParameterKind.Adjustable;
                }
            );

            if (onlyLoadingParams.Count <= 0)
            {
                throw new ManagedException("No loading parameters found!");
            }

            // The foreach casts each IParameter to Parameters.Manager.Parameter; an element of
            // another type would throw InvalidCastException part way through, after earlier
            // parameters were set.
            foreach (Parameters.Manager.Parameter p in onlyLoadingParams)
            {
                ParametersManager.SetParameter(p);
            }
            // Update and the positions reload come after all parameters are set, so the teach
            // positions reflect the imported values; the axis drivers' own parameters are not
            // reloaded here.
            ParametersManager.Update();
            _positions.LoadParameters();
        }

        /// <summary>
        /// Sets Case4G, which the polling loop turns into case5 with a 20 ms recheck, and raises
        /// NCTRetrievedByUser at once on the caller's thread.
        /// </summary>
        public void InsertedNctRemoved()
        {
            currentInsertAreaStatus = InsertAreaCase.Case4G_NctRemoved;
            NCTRetrievedByUser?.Invoke();
        }

        /// <summary>
        /// Must be assigned before MoveNctFromInsertToLoader or MoveNctClampedFromInsertToLoader
        /// reach their flap check; invoking a null delegate throws NullReferenceException.
        /// </summary>
        public Func<InstrumentMode> InstrumentMode { get; set ; }

        /// <summary>
        /// Forwards an exception to ManagedExceptionOccured when it, or its direct inner exception,
        /// is an IManagedException. Null and every other exception are dropped without a trace.
        /// </summary>
        private void NotifyException(Exception exception)
        {
            if (exception == null)
            {
                return;
            }

            if (exception is IManagedException managedException)
            {
                ManagedExceptionOccured?.Invoke(managedException);
                return;
            }

            if (exception.InnerException is IManagedException innerManagedException)
            {
                ManagedExceptionOccured?.Invoke(innerManagedException);
            }
        }
    }
        #endregion Private methods
}
