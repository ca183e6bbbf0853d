/*
 * Drives the loading robot's three axes (lift, basket, fork) and its NCT transfers from a service
 * screen, and mirrors positions, sensors and barcodes back to the view. Button commands parse the
 * per-axis text or the selected lift slot on the UI thread. They then run the hardware call on a
 * worker task that polls the command status every 200 ms and shows failures in a message box on
 * the UI thread. Shared flags for absolute, relative and fork motion and ActionInProgress feed the
 * CanExecute methods, and the starts and ends of work re-raise CanExecuteChanged. Positions and
 * sensors are read only while OnTick is attached through SubscribeToGlobalTimer and the main
 * service is active, and connection events rebuild the lift slot list from the license. An
 * endurance run repeats insert, working-area and return transfers over all slots until it is
 * cancelled or reaches its loop limit.
 */
#nullable enable

using CommonData;
using CommonException;
using CommonException.Data;
using CommunicationInterfaces;
using CommunicationPocos;
using LiveCharts;
using LiveCharts.Defaults;
using ServiceSoftware.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalvoTro.WPF.Core.Commands;
using System.Windows.Media;
using ServiceSoftware.Resources.Helpers;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.UiWorkerThread;
using System.Windows.Threading;
using Utility;
using CommonDataEnumTypes;
using Colors = System.Windows.Media.Colors;

namespace ServiceSoftware.Views.Loading
{
    internal class LoadingViewModel : GalvoTro.WPF.Core.NotifierBase, IDisposable
    {
        /// <summary>
        /// Brush values double as selection state: the CleanUpLastClick methods find the
        /// highlighted entry by comparing its color with SelectedItemColor or
        /// SelectedTransferLiftColor. Changing these brushes therefore changes which entry counts
        /// as selected.
        /// </summary>
        Brush SelectedItemColor = Brushes.Yellow;
        Brush NotSelectedItemColor = Brushes.White;
        Brush SelectedTransferLiftColor = Brushes.Yellow;
        Brush NotSelectedTransferLiftColor = Brushes.White;

        /// <summary>
        /// Every hardware call, event subscription and the polling timer go through this service.
        /// The faulted-task continuations also lock on this instance while they report.
        /// </summary>
        private readonly ICommunicationService _communicationService;
        private readonly IInformationBar _informationBar;

        /// <summary>
        /// Backing flag read directly by every CanExecute method and by OnTick. It is written only
        /// through IsMainServiceActived, from the connection and service status handlers.
        /// </summary>
        private bool _isMainServiceActived;

        /// <summary>
        /// _absoluteMoveInProgress and _relativeMoveInProgress are raised by the UI-side Execute
        /// methods before a task starts. Both are cleared together in the finally of
        /// ExecuteAxisCommand. While either is set, all single-axis buttons report that they cannot
        /// run, including free wheel, stop, init and home.
        /// </summary>
        private bool _absoluteMoveInProgress;
        private bool _relativeMoveInProgress;
        /// <summary>
        /// Set while a fork command runs. ExecuteAxisCommand refuses other axes while it is set,
        /// and the transfer and endurance buttons are disabled by it.
        /// </summary>
        private bool _forkMovementInProgress;
        /// <summary>
        /// Guards only the write in NotifyForkInMotion. Reads of _forkMovementInProgress do not
        /// take this lock.
        /// </summary>
        private readonly object _lockMovementInLoadingInProgress = new object();

        /// <summary>
        /// Target text for each axis. Each setter mirrors it into MoveAxisPosition at the axis
        /// index, which is what ExecuteAbsMoveOneAxis parses.
        /// </summary>
        private string _moveAxisPositionLift;
        private string _moveAxisPositionBasket;
        private string _moveAxisPositionFork;

        /// <summary>
        /// Fixed positions inside the three-entry per-axis collections: MoveAxisPosition,
        /// SelectedIncrementValue, AxisCurrentPosition, AxisInitState and AxisFreeWheelState. Each
        /// of these is created with exactly three entries.
        /// </summary>
        private const int LiftIndex = 0;
        private const int BasketIndex = 1;
        private const int ForkIndex = 2;

        /// <summary>
        /// Used to convert RoboticAxisId into an int
        /// ex : RoboticAxisId.Lift => AxisIndex["Lift"] => 0
        /// </summary>
        public Dictionary<string, int> AxisIndex = new Dictionary<string, int>();
        /// <summary>
        /// Maps the same command-parameter names as AxisIndex ("Lift", "Basket", "Fork") to the
        /// hardware axis. A parameter outside these three names raises KeyNotFoundException in the
        /// Execute methods.
        /// </summary>
        public Dictionary<string, RoboticAxisID> AxisID = new Dictionary<string, RoboticAxisID>();

        /// <summary>
        /// Three entries each, overwritten in place on every timer tick by GetCurrentRobotPosition.
        /// Replacing items rather than the whole collection lets bindings update through the
        /// collection's own change events.
        /// </summary>
        ObservableCollection<bool> _axisInitState = new ObservableCollection<bool>() { false, false, false };
        ObservableCollection<bool> _axisFreeWheelState = new ObservableCollection<bool>() { false, false, false };

        /// <summary>
        /// Per-axis increment text, set to "1.0" in the constructor. The relative move methods
        /// parse the entry at the axis index.
        /// </summary>
        string[] _selectedIncrementValue = new string[3];

        /// <summary>
        /// Position Axis (Lift,Basket,Fork)
        /// </summary>
        ObservableCollection<string> _moveAxisPosition;

        /// <summary>
        /// Reads 0 for all three axes until the first tick fetches real positions.
        /// </summary>
        ObservableCollection<float> _axisCurrentPosition = new ObservableCollection<float>() { 0, 0, 0 };

        /// <summary>
        /// One display string per barcode reader, index 0 to 2. DisplayBarcodes fills them and
        /// ClearDisplayBarcodes blanks them.
        /// </summary>
        ObservableCollection<string> _barcodes = new ObservableCollection<string>() { "", "", "" };

        /// <summary>
        /// Rebuilt from the license slot count by refreshLoadLocationDisplay whenever the
        /// connection comes up. The transfer commands and the endurance run look up slots in it by
        /// Location.
        /// </summary>
        IList<LoaderLocationDisplay> _liftSlotList;

        // Slot Transfer (StorageCart, Nitrogencabinet or work table or Stock)
        LoaderLocationDisplay _workingArea;

        // Loading Endurance
        CancellationTokenSource _enduranceLoadingToken;
        /// <summary>
        /// Replaced, together with _enduranceLoadingToken, each time a run starts, and cleared by
        /// ExecuteStopLoadingEndurance.
        /// </summary>
        Task _enduranceLoadingTask;
        /// <summary>
        /// Count of endurance cycles started in the current run. It is reset to 0 at the start of a
        /// run and compared against the total before each cycle.
        /// </summary>
        int _enduranceLoop;
        /// <summary>
        /// 0 means no user limit: the symbol shows infinity and the run stops after 50000 cycles.
        /// </summary>
        uint _totalEnduranceLoop;
        string _totalEnduranceLoopSymbol;

        /// <summary>
        /// True while a transfer or an endurance run is active. Its setter refreshes the transfer
        /// and endurance buttons.
        /// </summary>
        private bool _actionInProgress;
        private bool _enduranceInProgress;

        // Sensors color
        Color _internalSensorColor;
        Color _flapSensorColor;
        Color _externalSensorColor;
        Color _liftHomeSensorColor;
        Color _basketHomeSensorColor;
        Color _forkHomeSensorColor;

        public IMenuAdapterHolder MenuAdapterHolder { get; }

        /// <summary>
        /// Slot the transfer commands act on. It stays null until the user or the endurance run
        /// picks one, and each transfer Execute method refuses to start while it is null.
        /// </summary>
        LoaderLocationDisplay _selectedLiftSlot;

        public bool IsMainServiceActived
        {
            get => _isMainServiceActived;
            set
            {
                // Status and connection events can repeat the same value; this check keeps
                // bindings from being notified when nothing changed.
                if (_isMainServiceActived == value)
                {
                    return;
                }

                _isMainServiceActived = value;
                Notify("IsMainServiceActived");
            }
        }

        public string MoveAxisPositionLift
        {
            get => _moveAxisPositionLift;
            set
            {
                _moveAxisPositionLift = value;
                // Writing into the shared collection keeps MoveAxisPosition[LiftIndex] in step
                // with the text, because the absolute move reads the collection and not this
                // property.
                MoveAxisPosition[LiftIndex] = _moveAxisPositionLift;

                // Clears the previously highlighted lift location. The lift location commands set
                // the new color only after this setter runs, so the new highlight survives.
                LiftCleanUpLastClick();
                Notify("MoveAxisPositionLift");
            }
        }

        public string MoveAxisPositionBasket
        {
            get => _moveAxisPositionBasket;
            set
            {
                _moveAxisPositionBasket = value;
                MoveAxisPosition[BasketIndex] = _moveAxisPositionBasket;
                // Same pattern as the lift: mirror the text into the collection, then drop the
                // previous basket highlight.
                BasketCleanUpLastClick();
                Notify("MoveAxisPositionBasket");
            }
        }

        public string MoveAxisPositionFork
        {
            get => _moveAxisPositionFork;
            set
            {
                _moveAxisPositionFork = value;
                MoveAxisPosition[ForkIndex] = _moveAxisPositionFork;

                // Same pattern for the fork: the old fork highlight is removed before the caller
                // marks the new one.
                ForkCleanUpLastClick();
                Notify("MoveAxisPositionFork");
            }
        }

        /// <summary>
        /// Shared with the three MoveAxisPosition properties, which write into it by index. Its
        /// setter raises no change notification.
        /// </summary>
        public ObservableCollection<string> MoveAxisPosition { get => _moveAxisPosition; set => _moveAxisPosition = value; }

        /// <summary>
        /// Single display entry for the working area. Transfer commands switch its IsNctOnSlot
        /// between the two marker values together with the lift slot they act on.
        /// </summary>
        public LoaderLocationDisplay WorkingArea { get => _workingArea; set => _workingArea = value; }
        public IList<LoaderLocationDisplay> LiftSlotList
        {
            get => _liftSlotList;
            set
            {
                // Compares references, so only assigning a different list object notifies the
                // view. refreshLoadLocationDisplay relies on this by handing over a fresh copy.
                if (_liftSlotList == value)
                {
                    return;
                }
                _liftSlotList = value;
                Notify(nameof(LiftSlotList));
            }
        }

        public bool ActionInProgress
        {
            get => _actionInProgress;
            set
            {
                if (_actionInProgress == value)
                {
                    return;
                }
                _actionInProgress = value;
                Notify(nameof(ActionInProgress));
                // Refreshing the transfer buttons here means every toggle of ActionInProgress
                // re-evaluates CanExecuteMoveCommand and CanExecuteLoadingEndurance. That includes
                // the toggles in the finally blocks of the Run methods.
                UpdateButtonMoveLoading();
            }
        }

        public bool EnduranceInProgress
        {
            get => _enduranceInProgress;
            set
            {
                if (_enduranceInProgress == value)
                {
                    return;
                }

                _enduranceInProgress = value;
                // Display-only flag; no CanExecute method reads it.
                Notify(nameof(EnduranceInProgress));
            }
        }

        public Color InternalSensorColor
        {
            get => _internalSensorColor;
            set
            {
                // Each sensor color setter notifies only on a real change, so a timer tick with
                // unchanged sensors raises no property events.
                if (_internalSensorColor == value)
                {
                    return;
                }
                else
                {
                    _internalSensorColor = value;
                    Notify(nameof(InternalSensorColor));
                }
            }
        }

        public Color FlapSensorColor
        {
            get => _flapSensorColor;
            set
            {
                if (_flapSensorColor == value)
                {
                    return;
                }
                else
                {
                    _flapSensorColor = value;
                    Notify(nameof(FlapSensorColor));
                }
            }
        }

        public Color ExternalSensorColor
        {
            get => _externalSensorColor;
            set
            {
                if (_externalSensorColor == value)
                {
                    return;
                }
                else
                {
                    _externalSensorColor = value;
                    Notify(nameof(ExternalSensorColor));
                }
            }
        }


        public Color LiftHomeSensorColor
        {
            get => _liftHomeSensorColor;
            set
            {
                if (_liftHomeSensorColor == value)
                {
                    return;
                }
                else
                {
                    _liftHomeSensorColor = value;
                    Notify(nameof(LiftHomeSensorColor));
                }
            }
        }

        public Color BasketHomeSensorColor
        {
            get => _basketHomeSensorColor;
            set
            {
                if (_basketHomeSensorColor == value)
                {
                    return;
                }
                else
                {
                    _basketHomeSensorColor = value;
                    Notify(nameof(BasketHomeSensorColor));
                }
            }
        }

        public Color ForkHomeSensorColor
        {
            get => _forkHomeSensorColor;
            set
            {
                if (_forkHomeSensorColor == value)
                {
                    return;
                }
                else
                {
                    _forkHomeSensorColor = value;
                    Notify(nameof(ForkHomeSensorColor));
                }
            }
        }


        public LoaderLocationDisplay SelectedLiftSlot
        {
            get => _selectedLiftSlot;
            set
            {
                // Reselecting the same slot returns early, so its highlight is not cleared and
                // reapplied.
                if (value == _selectedLiftSlot)
                    return;

                _selectedLiftSlot = value;
                // Removes the marker from the slot painted before, then paints the entry equal to
                // value. The endurance run uses this to show which slot it is working on.
                LiftSlotCleanUpLastClick();
                LiftSlotList.Where(l => l == value).FirstOrDefault().color = SelectedTransferLiftColor;
                Notify($"SelectedLiftSlot");
            }
        }

        #region Configuration
        bool _axisAutoMoveOnButtonClick;
        /// <summary>
        /// When true, picking a stored location also starts an absolute move of that axis to it.
        /// When false, the location only fills the target text.
        /// </summary>
        public bool AxisAutoMoveOnButtonClick
        {
            get => _axisAutoMoveOnButtonClick;
            set
            {
                if (_axisAutoMoveOnButtonClick == value)
                    return;

                _axisAutoMoveOnButtonClick = value;
                Notify(nameof(AxisAutoMoveOnButtonClick));
            }
        }

        /// <summary>
        ///  display de bool to know if the axis is initialized
        /// </summary>
        public ObservableCollection<bool> AxisInitState
        {
            get => _axisInitState;
            set
            {
                if (_axisInitState == value)
                {
                    return;
                }
                else
                {
                    _axisInitState = value;
                }
            }
        }

        /// <summary>
        /// display the free wheel state of the axis
        /// </summary>
        public ObservableCollection<bool> AxisFreeWheelState
        {
            get => _axisFreeWheelState;
            set
            {
                if (_axisFreeWheelState == value)
                {
                    return;
                }
                else
                {
                    _axisFreeWheelState = value;
                }
            }
        }

        /// <summary>
        /// increment to move the axis
        /// </summary>
        public string[] SelectedIncrementValue
        {
            get => _selectedIncrementValue;
            set
            {
                if (_selectedIncrementValue == value)
                {
                    return;
                }
                else
                {
                    _selectedIncrementValue = value;
                    Notify("SelectedIncrementValue");
                }
            }
        }

        /// <summary>
        /// Returns a new array on each read. The entries are the choices for SelectedIncrementValue
        /// and must parse with Conversions.TryParseStrToFloat for a relative move to run.
        /// </summary>
        public string[] IncrementsRelativeMove => new string[] { "0.001", "0.01", "0.1", "1.0", "10.0", "100.0" };

        /// <summary>
        /// Used to get the value of the increment
        /// </summary>
        public float IncrementValueToSend;

        /// <summary>
        /// display the current position of the axis
        /// </summary>
        public ObservableCollection<float> AxisCurrentPosition
        {
            get => _axisCurrentPosition;
            set
            {
                if (_axisCurrentPosition == value)
                {
                    return;
                }
                else
                {
                    _axisCurrentPosition = value;
                }
            }
        }

        public ObservableCollection<string> Barcodes
        {
            get => _barcodes;
            set
            {
                if (_barcodes == value)
                {
                    return;
                }
                else
                {
                    _barcodes = value;
                }
            }
        }

        #endregion

        #region Loading Endurance Run

        public int EnduranceLoop
        {
            get => _enduranceLoop;
            set
            {
                if (_enduranceLoop == value)
                {
                    return;
                }

                _enduranceLoop = value;
                Notify(nameof(EnduranceLoop));
            }
        }

        public uint TotalEnduranceLoop
        {
            get => _totalEnduranceLoop;
            set
            {
                // The field is written before the symbol because the symbol setter reads
                // _totalEnduranceLoop. Example: setting 0 passes "0" to the symbol, which stores
                // the infinity sign; setting 25 stores "25".
                _totalEnduranceLoop = value;
                TotalEnduranceLoopSymbol = value.ToString();
                Notify(nameof(TotalEnduranceLoop));
            }
        }

        public string TotalEnduranceLoopSymbol
        {
            get => _totalEnduranceLoopSymbol;
            set
            {
                // The early return compares the incoming text with the stored text. Because 0 is
                // stored as the infinity sign, setting 0 twice still reaches the assignment and
                // notifies again.
                if (_totalEnduranceLoopSymbol == value)
                {
                    return;
                }

                _totalEnduranceLoopSymbol = _totalEnduranceLoop == 0 ? "\u221E" : value; // "∞"; // requests by customer
                Notify(nameof(TotalEnduranceLoopSymbol));
            }
        }

        #endregion

        #region Loading Positions

        /// <summary>
        /// Rebuilt by GetLoadingLocations from the service's stored positions. The location
        /// commands look up items by Location and recolor them to mark the last choice.
        /// </summary>
        public ObservableCollection<LiftLocationTuple> LiftLocationsSsw { get; set; }
        public ObservableCollection<BasketLocationTuple> BasketLocationsSsw { get; set; }
        public ObservableCollection<ForkLocationTuple> ForkLocationsSsw { get; set; }

        #endregion

        #region Commands
        /// <summary>
        /// The single-axis commands take an axis name string as their parameter; it is used as a
        /// key in AxisID and AxisIndex.
        /// </summary>
        public IDelegateCommandLight AbsMoveOneAxisDelegate { get; }
        public IDelegateCommandLight FreeWheelOneAxisDelegate { get; }
        public IDelegateCommandLight StopHoldOneAxisDelegate { get; }
        public IDelegateCommandLight InitOneAxisDelegate { get; }
        public IDelegateCommandLight GoHomeOneAxisDelegate { get; }
        public IDelegateCommandLight RelativeMoveNegative { get; }
        public IDelegateCommandLight RelativeMovePositive { get; }
        public IDelegateCommandLight SavePositionParameter { get; }
        public IDelegateCommandLight CancelParameterSave { get; }
        public IDelegateCommandLight MoveWorkingAreaToLift { get; }
        public IDelegateCommandLight MoveLiftToReturnToUser { get; }
        public IDelegateCommandLight MoveInsertToLift { get; }
        public IDelegateCommandLight MoveReturnToRetrieveArea { get; }
        public IDelegateCommandLight MoveLiftToWorkingArea { get; }
        public IDelegateCommandLight ReadBarcodesDelegate { get; }       
        public IDelegateCommandLight SetupBCReadersDelegate { get; }

        /// <summary>
        /// These commands take a location enum value and resolve it against the matching locations
        /// collection. A value not found there is ignored.
        /// </summary>
        public ICommand LiftLocationCommandUp { get; }
        public ICommand LiftLocationCommandDown { get; }
        public ICommand LiftLocationCommand { get; }
        public ICommand LiftLocationSaveCommand { get; }
        public ICommand BasketLocationCommand { get; }
        public ICommand BasketLocationSaveCommand { get; }
        public ICommand ForkLocationCommand { get; }
        public ICommand ForkLocationSaveCommand { get; }
        /// <summary>
        /// Run is disabled while ActionInProgress is set or a fork move is active. Stop needs only
        /// the main service, so it stays usable during a run.
        /// </summary>
        public IDelegateCommandLight RunLoadingEndurance { get; }
        public ICommand StopLoadingEndurance { get; }

        /// <summary>
        /// Two marker values stored in IsNctOnSlot of the slot entries and the working area. The
        /// transfer code compares them by exact equality, so an entry counts as holding an NCT only
        /// when it holds NctIsOnLocation.
        /// </summary>
        float NctIsOnLocation = 0.5f;
        float NctIsNotOnLocation = 0.1f;

        public LoadingViewModel(ICommunicationService communicationService, IInformationBar informationBar, IMenuAdapterHolder menuAdapterHolder)
        {
            // MoveAxisPosition needs its three entries before anything sets a per-axis target,
            // because the setters write by index.
            _moveAxisPosition = new ObservableCollection<string>();
            _moveAxisPosition.Add("");
            _moveAxisPosition.Add("");
            _moveAxisPosition.Add("");

            _communicationService = communicationService;
            _informationBar = informationBar;

            MenuAdapterHolder = menuAdapterHolder;

            #region Commands binding

            // All five single-axis commands share CanExecuteAbsMoveOneAxis. One running absolute
            // or relative move therefore disables free wheel, stop and hold, init and home as
            // well.
            AbsMoveOneAxisDelegate = new DelegateCommandLight<object>(ExecuteAbsMoveOneAxis, CanExecuteAbsMoveOneAxis);
            FreeWheelOneAxisDelegate = new DelegateCommandLight<object>(ExecuteFreeWheelOneAxis, CanExecuteAbsMoveOneAxis);
            StopHoldOneAxisDelegate = new DelegateCommandLight<object>(ExecuteStopHoldOneAxis, CanExecuteAbsMoveOneAxis);
            InitOneAxisDelegate = new DelegateCommandLight<object>(ExecuteInitOneAxis, CanExecuteAbsMoveOneAxis);
            GoHomeOneAxisDelegate = new DelegateCommandLight<object>(ExecuteGoHomeOneAxis, CanExecuteAbsMoveOneAxis);
            RelativeMoveNegative = new DelegateCommandLight<object>(ExecuteNegativeRelativeMove, CanExecuteRelativeMove);
            RelativeMovePositive = new DelegateCommandLight<object>(ExecutePositiveRelativeMove, CanExecuteRelativeMove);
            LiftLocationCommandUp = new DelegateCommandLight<LiftLocation>(ExecuteLiftLocationCommandUp, CanExecuteLiftLocationCommand);
            LiftLocationCommandDown = new DelegateCommandLight<LiftLocation>(ExecuteLiftLocationCommandDown, CanExecuteLiftLocationCommand);
            LiftLocationCommand = new DelegateCommandLight<LiftLocation>(ExecuteLiftLocationCommand, CanExecuteLiftLocationCommand);
            LiftLocationSaveCommand = new DelegateCommandLight<LiftLocation>(ExecuteLiftLocationSaveCommand, CanExecuteLiftLocationCommand);
            BasketLocationCommand = new DelegateCommandLight<BasketLocation>(ExecuteBasketLocationCommand, CanExecuteBasketLocationCommand);
            BasketLocationSaveCommand = new DelegateCommandLight<BasketLocation>(ExecuteBasketLocationSaveCommand, CanExecuteBasketLocationCommand);
            ForkLocationCommand = new DelegateCommandLight<ForkLocation>(ExecuteForkLocationCommand, CanExecuteForkLocationCommand);
            ForkLocationSaveCommand = new DelegateCommandLight<ForkLocation>(ExecuteForkLocationSaveCommand, CanExecuteForkLocationCommand);
            // Transfer commands take no parameter; they act on SelectedLiftSlot.
            MoveWorkingAreaToLift = new DelegateCommandLight(ExecuteMoveWorkingAreaToLift, CanExecuteMoveCommand);
            MoveLiftToReturnToUser = new DelegateCommandLight(ExecuteMoveLiftToReturnToUser, CanExecuteMoveCommand);
            MoveInsertToLift = new DelegateCommandLight(ExecuteMoveInsertToLift, CanExecuteMoveCommand);
            MoveReturnToRetrieveArea = new DelegateCommandLight(ExecuteMoveReturnToRetrieveArea, CanExecuteMoveCommand);
            MoveLiftToWorkingArea = new DelegateCommandLight(ExecuteMoveLiftToWorkingArea, CanExecuteMoveCommand);
            ReadBarcodesDelegate = new DelegateCommandLight(ExecuteReadBarcodes, CanExecuteReadBarcodes);            
            SetupBCReadersDelegate = new DelegateCommandLight(ExecuteSetupBCReaders, CanExecuteReadBarcodes);
            RunLoadingEndurance = new DelegateCommandLight(ExecuteRunLoadingEndurance, CanExecuteLoadingEndurance);
            StopLoadingEndurance = new DelegateCommandLight(ExecuteStopLoadingEndurance, CanExecuteStopLoadingEndurance);

            #endregion

            // Writing items into the existing array raises no notification; only replacing the
            // whole array notifies.
            SelectedIncrementValue[LiftIndex] = "1.0";
            SelectedIncrementValue[BasketIndex] = "1.0";
            SelectedIncrementValue[ForkIndex] = "1.0";


            // These names are the command parameters bound in the view. AxisIndex and AxisID must
            // hold the same three keys.
            AxisIndex.Add("Lift", LiftIndex);
            AxisIndex.Add("Basket", BasketIndex);
            AxisIndex.Add("Fork", ForkIndex);

            AxisID.Add("Lift", RoboticAxisID.LoadingAxisLift);
            AxisID.Add("Basket", RoboticAxisID.LoadingAxisBasket);
            AxisID.Add("Fork", RoboticAxisID.LoadingAxisFork);


            // The working area starts marked empty.
            WorkingArea = new LoaderLocationDisplay { Location = LoaderLocation.WorkingArea, Title = "Working area", color = NotSelectedTransferLiftColor, IsNctOnSlot = NctIsNotOnLocation };


            // The three collections must exist before GetLoadingLocations clears and refills them
            // below.
            LiftLocationsSsw = new ObservableCollection<LiftLocationTuple>();
            BasketLocationsSsw = new ObservableCollection<BasketLocationTuple>();
            ForkLocationsSsw = new ObservableCollection<ForkLocationTuple>();

            // Applies the current service state once before subscribing, so the flag is set even
            // if no event ever fires. When connected, this also builds LiftSlotList from the
            // license.
            OnConnectionChanged(connected: _communicationService.IsMainServiceActive());
            _communicationService.ConnectionChanged += OnConnectionChanged;
            _communicationService.MainServiceStatusChanged += OnMainServiceStatusChanged;
            _communicationService.DetectedBarcodes += OnDetectedBarcodes;

            // Loads stored positions once here; the save and import paths reload them later.
            GetLoadingLocations();

            // Starts with no loop limit, which also sets the symbol to infinity.
            TotalEnduranceLoop = 0;
        }

        void refreshLoadLocationDisplay()
        {
            // LIFT locations
            LiftSlotList = new List<LoaderLocationDisplay>();
            // Without a license or a slot count, the list stays empty, so the transfer commands
            // and the endurance run find no slots.
            var l = _communicationService.GetLicense();
            if (l == null || !l.LevelsInLiftCount.HasValue)
                return;

            // Example: with a count of 4, each enum member from Slot1 up to the member whose
            // numeric value is 4 is added, in the order Enum.GetValues returns them.
            var _nb = l.LevelsInLiftCount.Value;
            foreach (var _location in Enum.GetValues(typeof(LoaderLocation)).Cast<LoaderLocation>())
            {
                if (_location >= LoaderLocation.Slot1 && _location <= ((LoaderLocation)_nb))
                {
                    // Each new slot starts unselected and marked empty, whatever the machine
                    // holds; later transfers update the marker.
                    LiftSlotList.Add(new LoaderLocationDisplay { Location = _location, Title = $"{_location}", color = NotSelectedTransferLiftColor, IsNctOnSlot = NctIsNotOnLocation });
                }
            }
            // Handed on again as a new list once filled: the view does not see additions to a plain list.
            LiftSlotList = LiftSlotList.ToList();
        }

        private void LiftSlotCleanUpLastClick()
        {
            // Finds the highlighted slot by its brush, not by a stored reference. Only the first
            // match is reset.
            var _lastlift = LiftSlotList.Where(l => (l.color == SelectedTransferLiftColor)).FirstOrDefault();
            if (_lastlift != null)
            {
                _lastlift.color = NotSelectedTransferLiftColor;
            }
        }

        private void LiftCleanUpLastClick()
        {
            // A lift tuple carries three buttons (position, up, down). Whichever of them was
            // highlighted, all three colors are reset.
            var _last = LiftLocationsSsw.Where(l => (l.color == SelectedItemColor) || (l.colorUp == SelectedItemColor) || (l.colorDown == SelectedItemColor)).FirstOrDefault();
            if (_last != null)
            {
                _last.color = NotSelectedItemColor;
                _last.colorUp = NotSelectedItemColor;
                _last.colorDown = NotSelectedItemColor;
            }
        }

        private void BasketCleanUpLastClick()
        {
            // Basket and fork tuples have a single button, so only their color is reset.
            var _last = BasketLocationsSsw.Where(l => (l.color == SelectedItemColor)).FirstOrDefault();
            if (_last != null)
            {
                _last.color = NotSelectedItemColor;
            }
        }

        private void ForkCleanUpLastClick()
        {
            var _last = ForkLocationsSsw.Where(l => (l.color == SelectedItemColor)).FirstOrDefault();
            if (_last != null)
            {
                _last.color = NotSelectedItemColor;
            }
        }

        #region Lift

        private bool CanExecuteLiftLocationCommand(LiftLocation liftLocation)
        {
            // Always true: the lift location buttons stay enabled regardless of connection or
            // motion.
            return true;
        }

        private void ExecuteLiftLocationCommand(LiftLocation liftLocation)
        {
            // A location absent from the loaded positions is ignored.
            var _lift = LiftLocationsSsw.Where(l => l.Location == liftLocation).FirstOrDefault();
            if (_lift == null)
            {
                return;
            }

            // The target text is set first, which clears the previous highlight, and only then is
            // this tuple marked. Swapping the two lines would erase the new highlight at once.
            MoveAxisPositionLift = _lift.PositionMm.ToString();
            _lift.color = SelectedItemColor;

            if (AxisAutoMoveOnButtonClick)
            {
                // This direct call skips CanExecuteAbsMoveOneAxis. The checks inside
                // ExecuteAbsMoveOneAxis (module READY, parsable position) are the only guards on
                // this path.
                ExecuteAbsMoveOneAxis("Lift");
            }
        }

        private void ExecuteLiftLocationSaveCommand(LiftLocation liftLocation)
        {
            var _lift = LiftLocationsSsw.Where(l => l.Location == liftLocation).FirstOrDefault();
            if (_lift == null)
            {
                return;
            }

            // Only the location is passed; no position value from this screen is sent. The reload
            // below shows what the service stored.
            _communicationService.LoadingSaveLiftLocationInParameters(liftLocation);

            // The reload rebuilds all three collections, which also clears every highlight.
            GetLoadingLocations();

            _informationBar.Enqueue("Location saved");
        }

        private void ExecuteLiftLocationCommandUp(LiftLocation liftLocation)
        {
            var _lift = LiftLocationsSsw.Where(l => l.Location == liftLocation).FirstOrDefault();
            if (_lift == null)
            {
                return;
            }

            // PositionMmUp is derived in GetLoadingLocations as PositionMm plus
            // DistanceLiftForkUpDown.
            MoveAxisPositionLift = _lift.PositionMmUp.ToString();
            _lift.colorUp = SelectedItemColor;

            if (AxisAutoMoveOnButtonClick)
            {
                ExecuteAbsMoveOneAxis("Lift");
            }
        }

        private void ExecuteLiftLocationCommandDown(LiftLocation liftLocation)
        {
            var _lift = LiftLocationsSsw.Where(l => l.Location == liftLocation).FirstOrDefault();
            if (_lift == null)
            {
                return;
            }

            // PositionMmDown is PositionMm minus DistanceLiftForkUpDown, marked through its own
            // colorDown field.
            MoveAxisPositionLift = _lift.PositionMmDown.ToString();
            _lift.colorDown = SelectedItemColor;

            if (AxisAutoMoveOnButtonClick)
            {
                ExecuteAbsMoveOneAxis("Lift");
            }
        }



        #endregion

        #region Basket

        private void ExecuteBasketLocationCommand(BasketLocation basketLocation)
        {
            var _basket = BasketLocationsSsw.Where(l => (l.Location == basketLocation)).FirstOrDefault();
            if (_basket == null)
            {
                return;
            }

            // Same order as for the lift: the target text first, which clears the old highlight,
            // then the new one.
            MoveAxisPositionBasket = _basket.PositionMm.ToString();
            _basket.color = SelectedItemColor;

            if (AxisAutoMoveOnButtonClick)
            {
                ExecuteAbsMoveOneAxis("Basket");
            }
        }

        /// <summary>
        /// Always true, like the lift location check.
        /// </summary>
        private bool CanExecuteBasketLocationCommand(BasketLocation basketLocation)
        {

            return true;
        }

        private void ExecuteBasketLocationSaveCommand(BasketLocation basketLocation)
        {
            var _basket = BasketLocationsSsw.Where(l => (l.Location == basketLocation)).FirstOrDefault();
            if (_basket == null)
            {
                return;
            }

            // As for the lift, only the location is sent, then the positions are reloaded.
            _communicationService.LoadingSaveBasketLocationInParameters(basketLocation);

            GetLoadingLocations();

            _informationBar.Enqueue("Location saved");
        }

        #endregion

        #region Fork

        private void ExecuteForkLocationCommand(ForkLocation forkLocation)
        {
            var _fork = ForkLocationsSsw.Where(l => (l.Location == forkLocation)).FirstOrDefault();
            if (_fork == null)
            {
                return;
            }

            // Same order as for the lift: the target text first, then the highlight.
            MoveAxisPositionFork = _fork.PositionMm.ToString();
            _fork.color = SelectedItemColor;

            if (AxisAutoMoveOnButtonClick)
            {
                ExecuteAbsMoveOneAxis("Fork");
            }
        }

        private bool CanExecuteForkLocationCommand(ForkLocation location)
        {

            return true;
        }

        private void ExecuteForkLocationSaveCommand(ForkLocation forkLocation)
        {
            var _fork = ForkLocationsSsw.Where(l => (l.Location == forkLocation)).FirstOrDefault();
            if (_fork == null)
            {
                return;
            }

            _communicationService.LoadingSaveForkLocationInParameters(forkLocation);

            GetLoadingLocations();

            _informationBar.Enqueue("Location saved");
        }

        #endregion


        void GetLoadingLocations()
        {
            // One service call returns the positions of all axes plus the lift up/down distance;
            // the entries are split by axis below.
            var _positions = _communicationService.GetLoadingPositions();

            // Clearing rather than replacing keeps the same collection objects bound to the view.
            LiftLocationsSsw.Clear();
            BasketLocationsSsw.Clear();
            ForkLocationsSsw.Clear();

            // Example: a lift entry at 120 mm with DistanceLiftForkUpDown of 15 gives
            // PositionMmDown 105 and PositionMmUp 135. The raw EnumLocation number is cast to
            // LiftLocation.
            foreach (var lift in _positions.positions.Where(l => l.axis == RoboticAxisID.LoadingAxisLift))
            {
                LiftLocationsSsw.Add(new LiftLocationTuple()
                {
                    Location = (LiftLocation)lift.EnumLocation,
                    PositionMm = lift.PositionMm,
                    PositionMmDown = lift.PositionMm - _positions.DistanceLiftForkUpDown,
                    PositionMmUp = lift.PositionMm + _positions.DistanceLiftForkUpDown,
                    Adjustable = lift.Adjustable,
                    color = NotSelectedItemColor,
                    colorDown = NotSelectedItemColor,
                    colorUp = NotSelectedItemColor
                });
            }

            // Basket entries take their EnumLocation number cast to BasketLocation and have no
            // up/down variants.
            foreach (var _basket in _positions.positions.Where(l => l.axis == RoboticAxisID.LoadingAxisBasket))
            {

                BasketLocationsSsw.Add(new BasketLocationTuple()
                {
                    Location = (BasketLocation)_basket.EnumLocation,
                    PositionMm = _basket.PositionMm,
                    Adjustable = _basket.Adjustable,
                    color = NotSelectedItemColor
                });
            }

            foreach (var _fork in _positions.positions.Where(l => l.axis == RoboticAxisID.LoadingAxisFork))
            {
                // Fork entries whose EnumLocation is 6 or 10 are left out of the list, so they get
                // no button and cannot be picked or saved from this screen.
                if ((_fork.EnumLocation != 6) && (_fork.EnumLocation != 10))
                {
                    ForkLocationsSsw.Add(new ForkLocationTuple()
                    {
                        Location = (ForkLocation)_fork.EnumLocation,
                        PositionMm = _fork.PositionMm,
                        Adjustable = _fork.Adjustable,
                        color = NotSelectedItemColor
                    });
                }
            }

            // Only the lift property is announced. The Clear and Add calls already raise
            // collection events for all three collections.
            Notify(nameof(LiftLocationsSsw));
        }
        #endregion

        void OnTick(object sender, EventArgs e)
        {
            // Skips polling while the main service is not active, so no hardware read is
            // attempted.
            if (!_isMainServiceActived)
            {
                return;
            }

            // Position and sensor polling share one try. If the position read throws, the sensor
            // read is skipped too, and the last shown values stay until a later tick succeeds.
            try
            {
                GetCurrentRobotPosition();
                GetSensorStates();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Detaches only the connection and main-service status handlers. The timer handler is
        /// removed through UnsubscribeToGlobalTimer.
        /// </summary>
        public void Dispose()
        {
            _communicationService.ConnectionChanged -= OnConnectionChanged;
            _communicationService.MainServiceStatusChanged -= OnMainServiceStatusChanged;
        }

        void GetCurrentRobotPosition()
        {
            // Makes nine service calls per tick, three per axis, and writes the results into the
            // existing collections by index.
            AxisCurrentPosition[LiftIndex] = _communicationService.AxisGetPositionMm(RoboticAxisID.LoadingAxisLift);
            AxisCurrentPosition[BasketIndex] = _communicationService.AxisGetPositionMm(RoboticAxisID.LoadingAxisBasket);
            AxisCurrentPosition[ForkIndex] = _communicationService.AxisGetPositionMm(RoboticAxisID.LoadingAxisFork);

            _axisInitState[LiftIndex] = _communicationService.AxisIsPositionOK(RoboticAxisID.LoadingAxisLift);
            _axisInitState[BasketIndex] = _communicationService.AxisIsPositionOK(RoboticAxisID.LoadingAxisBasket);
            _axisInitState[ForkIndex] = _communicationService.AxisIsPositionOK(RoboticAxisID.LoadingAxisFork);

            _axisFreeWheelState[LiftIndex] = _communicationService.AxisIsFreeWheel(RoboticAxisID.LoadingAxisLift);
            _axisFreeWheelState[BasketIndex] = _communicationService.AxisIsFreeWheel(RoboticAxisID.LoadingAxisBasket);
            _axisFreeWheelState[ForkIndex] = _communicationService.AxisIsFreeWheel(RoboticAxisID.LoadingAxisFork);
        }

        void GetSensorStates()
        {

            var _lsensor = _communicationService.GetLoadingSensors();
            // An active sensor shows green and an inactive one gray.
            InternalSensorColor = _lsensor.InternalSensor ? Colors.Green : Colors.Gray;
            FlapSensorColor = _lsensor.FlapSensor ? Colors.Green : Colors.Gray;
            ExternalSensorColor = _lsensor.ExternalSensor ? Colors.Green : Colors.Gray;
            LiftHomeSensorColor = _lsensor.LiftHomeSensor ? Colors.Green : Colors.Gray;
            BasketHomeSensorColor = _lsensor.BasketHomeSensor ? Colors.Green : Colors.Gray;
            ForkHomeSensorColor = _lsensor.ForkHomeSensor ? Colors.Green : Colors.Gray;
        }

        void ExecuteAbsMoveOneAxis(object sender)
        {
            // Get current status of main modules
            if (_communicationService.LoadingModuleProperties.Status != ModuleStatus.READY)
            {
                // Thrown on the UI thread inside the command handler, before any flag is set or
                // task started. A loading module that is not READY therefore refuses the move
                // outright.
                throw new ManagedException(ErrorCodes.NotAuthorizedStatus, "Not authorized status");
            }

            // sender is the axis name bound as the command parameter.
            RoboticAxisID _axis = AxisID[sender as string];

            int _index = AxisIndex[sender as string];
            float _absPos;

            // Empty or unparsable target text stops here with a message and no move. For example
            // "12.5" parses and the axis is sent to 12.5 mm.
            if (String.IsNullOrEmpty(MoveAxisPosition[_index]) || !Conversions.TryParseStrToFloat(MoveAxisPosition[_index], out _absPos))
            {
                _informationBar.Enqueue("Absolute position is incorrect");
                return;
            }

            // Set before the task starts so CanExecute turns false at once; ExecuteAxisCommand
            // clears it in its finally.
            _absoluteMoveInProgress = true;
            Task.Run(() =>
                ExecuteAxisCommand(_axis, () =>
                {
                    // The basket uses the Fork_190_190 movement set, and the lift and fork use
                    // Fork_LowAccDec. The set is sent before every move.
                    if (_axis == RoboticAxisID.LoadingAxisBasket)
                    {
                      _communicationService.AxisSetMPS(_axis, MovementSet.Fork_190_190);
                    }
                    else
                    {
                        _communicationService.AxisSetMPS(_axis, MovementSet.Fork_LowAccDec);
                    }
                    
                    // The returned command object is what ExecuteAxisCommand polls while its
                    // status is CmdInProgress.
                    return _communicationService.AxisAbsoluteMoveMm(_axis, _absPos, CallingMode.Blocking);
                }, nameof(ExecuteAbsMoveOneAxis), "Axis moved"))
                .ContinueWith(t =>
                {
                    // Runs only when the task faulted, for example when ExecuteAxisCommand refuses
                    // a move because the fork is in motion. The fault is reported under this
                    // method's name.
                    lock (_communicationService) // Threading issue with serial link on socket
                    {
                        ExceptionListener.ManageException(t, nameof(ExecuteAbsMoveOneAxis));
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        void ExecuteFreeWheelOneAxis(object sender)
        {
            // Sent directly on the calling thread with no status polling; the message is queued as
            // soon as the call returns.
            _communicationService.AxisFreeWheel(AxisID[sender as string]);
            _informationBar.Enqueue("Axis in FreeWheel");
        }

        void ExecuteStopHoldOneAxis(object sender)
        {
            // Same pattern as free wheel: one synchronous call, then a message.
            _communicationService.AxisSoftStopAndHold(AxisID[sender as string]);
            _informationBar.Enqueue("Axis position held");
        }


        /// <summary>
        /// Shared runner for single-axis commands on a worker thread. It guards against fork
        /// motion, refreshes button states, runs the command and polls it every 200 ms until it
        /// leaves CmdInProgress. It then reports the result, clears the motion flags and refreshes
        /// the buttons again.
        /// </summary>
        void ExecuteAxisCommand(RoboticAxisID axis, Func<RoboticCmdPoco> axisCmd, string functionName, string infoExecOK)
        {
            // A fork command marks the fork busy, and any other axis throws while the fork is
            // busy. That throw happens before the try, so it reaches the caller's faulted
            // continuation.
            if (axis == RoboticAxisID.LoadingAxisFork)
                NotifyForkInMotion(true);
            else if (_forkMovementInProgress)
                throw new Exception("Unable to move because fork is in motion");

            // Re-evaluates button states so that flags set before the task show up in the view.
            AbsMoveOneAxisDelegate.RaiseCanExecuteChanged();
            RelativeMoveNegative.RaiseCanExecuteChanged();
            RelativeMovePositive.RaiseCanExecuteChanged();
            InitOneAxisDelegate.RaiseCanExecuteChanged();
            GoHomeOneAxisDelegate.RaiseCanExecuteChanged();
           
            UpdateButtonMoveLoading();

            try
            {
                var _cmd = axisCmd();

                // Each pass sleeps 200 ms and asks the service for a fresh status of the same
                // command. A 3 s move takes about 15 polls.
                while (_cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                {
                    Thread.Sleep(200);
                    _cmd = _communicationService.CheckLoadingCmdStatus(_cmd);
                }

                // Any final status other than CmdTerminatedSuccesfully is traced and shown as a
                // modal error box, marshalled to the UI thread.
                if (_cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
                {
                    Trace.TraceError($"{functionName} Axis:{axis} - {_cmd.ErrorMessage}");

                    UiThreadDispatcher.Dispatch(() =>
                    {
                        var _messageBox = new CustomMessageBox("Error", _cmd.ErrorMessage ?? "", nameof(ExecuteAxisCommand), MessageButtons.Ok, MessageType.Error);
                        _messageBox.ShowDialog();
                    }, DispatcherPriority.Normal);
                }
                else
                {
                    // An empty message means a silent success, which is what the relative moves
                    // pass.
                    if (infoExecOK != "")
                        _informationBar.Enqueue(infoExecOK);
                }
            }
            catch (Exception expt)
            {
                // Exceptions from the command or from polling are reported here and not rethrown.
                // The caller's faulted continuation therefore only sees the fork guard.
                ExceptionListener.ManageException(expt, nameof(ExecuteAxisCommand));
            }
            finally
            {


                // Cleared whatever the outcome, so a failed or throwing command re-enables the
                // buttons. Both flags are reset even though a call sets only one of them.
                _absoluteMoveInProgress = false;
                _relativeMoveInProgress = false;
                // Only a fork command clears the fork busy flag, matching the set at the start.
                if (axis == RoboticAxisID.LoadingAxisFork)
                    NotifyForkInMotion(false);

                AbsMoveOneAxisDelegate.RaiseCanExecuteChanged();
                RelativeMoveNegative.RaiseCanExecuteChanged();
                RelativeMovePositive.RaiseCanExecuteChanged();
                InitOneAxisDelegate.RaiseCanExecuteChanged();
                GoHomeOneAxisDelegate.RaiseCanExecuteChanged();
               
                UpdateButtonMoveLoading();
            }
        }

        void NotifyForkInMotion(bool isInMotion)
        {
            lock (_lockMovementInLoadingInProgress)
            {
                _forkMovementInProgress = isInMotion;
            }
        }

        void ExecuteInitOneAxis(object sender)
        {
            RoboticAxisID _axis = AxisID[sender as string];

            // Home search runs with the InitMovement set and reports "Axis initialized" on
            // success.
            Task.Run(() =>
                ExecuteAxisCommand(_axis, () =>
                {
                    _communicationService.AxisSetMPS(_axis, MovementSet.InitMovement);
                    return _communicationService.AxisHomeSearch(_axis, CallingMode.Blocking);
                }, nameof(ExecuteInitOneAxis), "Axis initialized"))
                .ContinueWith(t =>
                {
                    lock (_communicationService) // Threading issue with serial link on socket
                    {
                        ExceptionListener.ManageException(t, nameof(ExecuteInitOneAxis));
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        void ExecuteGoHomeOneAxis(object sender)
        {
            RoboticAxisID _axis = AxisID[sender as string];

            Task.Run(() =>
                ExecuteAxisCommand(_axis, () =>
                {
                    // Uses the same per-axis movement-set choice as the absolute move.
                    if (_axis == RoboticAxisID.LoadingAxisBasket)
                    {
                        _communicationService.AxisSetMPS(_axis, MovementSet.Fork_190_190);
                    }
                    else
                    {
                        _communicationService.AxisSetMPS(_axis, MovementSet.Fork_LowAccDec);
                    }
                    
                    return _communicationService.AxisGoHomePosition(_axis, CallingMode.Blocking);
                }, nameof(ExecuteGoHomeOneAxis), "Axis moved to home"))
                .ContinueWith(t =>
                {
                    lock (_communicationService) // Threading issue with serial link on socket
                    {
                        ExceptionListener.ManageException(t, nameof(ExecuteGoHomeOneAxis));
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Direction is 1 from the positive command and 0 from the negative one. The empty message
        /// keeps a successful step silent.
        /// </summary>
        void RelativeMoveAxisInternal(RoboticAxisID axis, float Pos, byte Direction)
        {
            ExecuteAxisCommand(axis, () =>
            {
                // Relative steps use the InitMovement set, unlike absolute moves.
                _communicationService.AxisSetMPS(axis, MovementSet.InitMovement);
                return _communicationService.AxisRelativeMoveMm(axis, Pos, Direction, CallingMode.Blocking);
            }, nameof(RelativeMoveAxisInternal), "");
        }

        #region Increment Move
        void ExecutePositiveRelativeMove(object sender)
        {
            var _axis = AxisID[sender as string];
            var _index = AxisIndex[sender as string];
            // Example: with "0.1" selected for Fork, the fork moves 0.1 mm in direction 1.
            string value = _selectedIncrementValue[_index];

            // Parses into the public IncrementValueToSend field, which the task below reads when
            // it runs.
            if (!Conversions.TryParseStrToFloat(value, out IncrementValueToSend))
            {
                _informationBar.Enqueue("Failed to convert '" + value + "' value to float!");
                return;
            }

            // Set before the task so the relative and absolute buttons disable at once.
            _relativeMoveInProgress = true;
            Task.Run(() => RelativeMoveAxisInternal(_axis, IncrementValueToSend, 1))
                .ContinueWith(t =>
                {
                    lock (_communicationService) // Threading issue with serial link on socket
                    {
                        ExceptionListener.ManageException(t, nameof(ExecutePositiveRelativeMove));
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        void ExecuteNegativeRelativeMove(object sender)
        {
            var _axis = AxisID[sender as string];
            var _index = AxisIndex[sender as string];
            string value = _selectedIncrementValue[_index];


            // Same parsing into the shared field as the positive move, and the same message on
            // failure.
            if (!Conversions.TryParseStrToFloat(value, out IncrementValueToSend))
            {
                _informationBar.Enqueue("Failed to convert '" + value + "' value to float!");
                return;
            }

            _relativeMoveInProgress = true;
            Task.Run(() => RelativeMoveAxisInternal(_axis, IncrementValueToSend, 0))
                .ContinueWith(t =>
                {
                    lock (_communicationService) // Threading issue with serial link on socket
                    {
                        ExceptionListener.ManageException(t, nameof(ExecuteNegativeRelativeMove));
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        #endregion

        bool CanExecuteAbsoluteMove()
        {
            return _isMainServiceActived && !_absoluteMoveInProgress && !_relativeMoveInProgress;
        }

        //used for axes (remove compute all tiles)
        bool CanExecuteAbsMoveOneAxis(object sender)
        {
            // Shared by all five single-axis commands. Fork motion alone does not disable them;
            // ExecuteAxisCommand refuses non-fork axes instead.
            return _isMainServiceActived && !_absoluteMoveInProgress && !_relativeMoveInProgress;
        }

        bool CanExecuteComputeTiles()
        {
            return _isMainServiceActived;
        }

        bool CanExecuteRelativeMove(object sender)
        {
            return _isMainServiceActived && !_absoluteMoveInProgress && !_relativeMoveInProgress;
        }

        void OnMainServiceStatusChanged(ServiceControllerStatus status)
        {
            // Any status other than Running, such as Stopped or StartPending, marks the service
            // inactive.
            IsMainServiceActived = status == ServiceControllerStatus.Running;
        }

        private void OnConnectionChanged(bool connected)
        {
            // A lost connection only clears the flag. LiftSlotList keeps its slots until the next
            // connect rebuilds it.
            IsMainServiceActived = connected;
            if (connected)
                refreshLoadLocationDisplay();
        }

        #region Move Command
        private bool CanExecuteMoveCommand()
        {
            // A transfer needs the service, no running action or endurance run, and an idle fork.
            return _isMainServiceActived && !_actionInProgress && !_forkMovementInProgress;
        }

        void UpdateButtonMoveLoading()
        {
            // Raised after every ActionInProgress change and around each single-axis command,
            // because CanExecuteMoveCommand and CanExecuteLoadingEndurance read those flags.
            MoveWorkingAreaToLift.RaiseCanExecuteChanged();
            MoveLiftToReturnToUser.RaiseCanExecuteChanged();
            MoveInsertToLift.RaiseCanExecuteChanged();
            MoveReturnToRetrieveArea.RaiseCanExecuteChanged();
            MoveLiftToWorkingArea.RaiseCanExecuteChanged();

            //Enduranse Run
            RunLoadingEndurance.RaiseCanExecuteChanged();
        }

        #region Insert To WorkinArea To Lift
        void MoveWorkingAreaToLiftCmd(LoaderLocation location)
        {
            // Blocking transfer from the working area into the given lift slot, polled the same
            // way as the axis commands.
            var _cmd = _communicationService.MoveNctFromWaToSlot(location, CallingMode.Blocking, throwException: true);

            while (_cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
            {
                Thread.Sleep(200);
                _cmd = _communicationService.CheckLoadingCmdStatus(_cmd);
            }

            // On a bad final status the display markers are left untouched and the method returns
            // without throwing.
            if (_cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
            {
                Trace.TraceError($"Move WorkingArea to {location} ", _cmd.ErrorCode, _cmd.ErrorMessage);
                UiThreadDispatcher.Dispatch(() =>
                {
                    var _messageBox = new CustomMessageBox("Error", _cmd.ErrorMessage ?? "", nameof(MoveWorkingAreaToLiftCmd), MessageButtons.Ok, MessageType.Error);
                    _messageBox.ShowDialog();
                }, DispatcherPriority.Normal);
                return;
            }

            //update front
            var _nctincab = LiftSlotList.Where(p => p.Location == location).FirstOrDefault();
            // Marker hand-over: the slot becomes occupied only if the working area was occupied,
            // and the working area is marked empty either way. Example: working area 0.5 and slot
            // 0.1 end as slot 0.5 and working area 0.1.
            if (WorkingArea.IsNctOnSlot == NctIsOnLocation)
            {
                _nctincab.IsNctOnSlot = NctIsOnLocation;
            }
            WorkingArea.IsNctOnSlot = NctIsNotOnLocation;
        }

        void RunMoveWorkingAreaToLift(LoaderLocation location)
        {
            try
            {
                // ActionInProgress brackets the move, so the transfer and endurance buttons stay
                // disabled until the finally resets it, even when the move throws.
                ActionInProgress = true;
                MoveWorkingAreaToLiftCmd(location);
                _informationBar.Enqueue($"Move WorkingArea to {location} terminated");
            }
            finally
            {
                ActionInProgress = false;
            }
        }

        void ExecuteMoveWorkingAreaToLift()
        {
            // Checked on the UI thread before any task starts; a message box asks the user to pick
            // a slot.
            if (SelectedLiftSlot == null)
            {
                var _messageBox = new CustomMessageBox("Information", "Select a Lift slot", string.Empty, MessageButtons.Ok, MessageType.Information);
                _messageBox.ShowDialog();
                return;
            }

            // SelectedLiftSlot.Location is read inside the task, when it starts running.
            Task.Run(() => RunMoveWorkingAreaToLift(SelectedLiftSlot.Location))
                .ContinueWith(t =>
                {
                    lock (_communicationService) // Threading issue with serial link on socket
                    {
                        ExceptionListener.ManageException(t, nameof(ExecuteMoveWorkingAreaToLift));
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        #endregion

        #region Lift To return WorkingArea

        void MoveLiftToWorkingAreaCmd(LoaderLocation location)
        {
            // Reverse of the working-area transfer, polled and reported in the same way.
            var _cmd = _communicationService.MoveNctFromSlotToWa(location, CallingMode.Blocking, throwException: true);

            while (_cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
            {
                Thread.Sleep(200);
                _cmd = _communicationService.CheckLoadingCmdStatus(_cmd);
            }

            if (_cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
            {
                Trace.TraceError($"Move {location} To WorkingArea", _cmd.ErrorCode, _cmd.ErrorMessage);
                UiThreadDispatcher.Dispatch(() =>
                {
                    var _messageBox = new CustomMessageBox("Error", _cmd.ErrorMessage ?? "", nameof(MoveLiftToWorkingAreaCmd), MessageButtons.Ok, MessageType.Error);
                    _messageBox.ShowDialog();
                }, DispatcherPriority.Normal);
                return;
            }

            //update front
            var _nctinliftslot = LiftSlotList.Where(p => p.Location == location).FirstOrDefault();
            // Mirror of the working-area transfer: the working area becomes occupied only if the
            // slot was, and the slot is always marked empty.
            if (_nctinliftslot.IsNctOnSlot == NctIsOnLocation)
            {
                WorkingArea.IsNctOnSlot = NctIsOnLocation;
            }
            _nctinliftslot.IsNctOnSlot = NctIsNotOnLocation;
        }

        void RunMoveLiftToWorkingArea(LoaderLocation location)
        {
            try
            {
                // Same bracketing of the move with ActionInProgress as in the other transfers.
                ActionInProgress = true;
                MoveLiftToWorkingAreaCmd(location);
                _informationBar.Enqueue($"Move {location} To WorkingArea terminated");
            }
            finally
            {
                ActionInProgress = false;
            }
        }

        void ExecuteMoveLiftToWorkingArea()
        {
            if (SelectedLiftSlot == null)
            {
                var _messageBox = new CustomMessageBox("Information", "Select a Lift slot", string.Empty, MessageButtons.Ok, MessageType.Information);
                _messageBox.ShowDialog();
                return;
            }

            // As with the other transfers, the selected slot's location is read when the task
            // starts.
            Task.Run(() => RunMoveLiftToWorkingArea(SelectedLiftSlot.Location))
                .ContinueWith(t =>
                {
                    lock (_communicationService) // Threading issue with serial link on socket
                    {
                        ExceptionListener.ManageException(t, nameof(ExecuteMoveLiftToWorkingArea));
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        #endregion

        #region Lift to return user
        void MoveLiftToReturnUserCmd(LoaderLocation location)
        {
            // Transfer from the lift slot out of the loader, polled and reported like the other
            // transfers.
            var _cmd = _communicationService.MoveNctFromLoaderToOutside(location, CallingMode.Blocking, true);

            while (_cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
            {
                Thread.Sleep(200);
                _cmd = _communicationService.CheckLoadingCmdStatus(_cmd);
            }

            if (_cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
            {
                Trace.TraceError($"Move {location} to retrieve area", _cmd.ErrorCode, _cmd.ErrorMessage);
                UiThreadDispatcher.Dispatch(() =>
                {
                    var _messageBox = new CustomMessageBox("Error", _cmd.ErrorMessage ?? "", nameof(MoveLiftToReturnUserCmd), MessageButtons.Ok, MessageType.Error);
                    _messageBox.ShowDialog();
                }, DispatcherPriority.Normal);
                return;
            }

            //update front
            var _nctinliftslot = LiftSlotList.Where(p => p.Location == location).FirstOrDefault();
            // After a successful return the slot is marked empty; the working area marker is not
            // touched.
            _nctinliftslot.IsNctOnSlot = NctIsNotOnLocation;
        }

        void RunMoveLiftToReturnUser(LoaderLocation location)
        {
            try
            {
                ActionInProgress = true;
                MoveLiftToReturnUserCmd(location);
                _informationBar.Enqueue($"Move {location} to retrieve is terminated");
            }
            finally
            {
                ActionInProgress = false;
            }
        }

        void ExecuteMoveLiftToReturnToUser()
        {
            if (SelectedLiftSlot == null)
            {
                var _messageBox = new CustomMessageBox("Information", "Select a Lift slot", string.Empty, MessageButtons.Ok, MessageType.Information);
                _messageBox.ShowDialog();
                return;
            }

            // Same background pattern as the other transfers.
            Task.Run(() => RunMoveLiftToReturnUser(SelectedLiftSlot.Location))
                .ContinueWith(t =>
                {
                    lock (_communicationService) // Threading issue with serial link on socket
                    {
                        ExceptionListener.ManageException(t, nameof(ExecuteMoveLiftToReturnToUser));
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
        }
        #endregion

        #region Insert to Lift
        void MoveInsertToLiftCmd(LoaderLocation location)
        {

            // Only inserts check that an NCT is inserted. The transfers between the working area
            // and the lift have no such check.
            var _cmd = _communicationService.MoveNctFromInsertToLoader(location, CallingMode.Blocking, checkNctInserted: true, throwException: true);

            // Polled like every other transfer.
            while (_cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
            {
                Thread.Sleep(200);
                _cmd = _communicationService.CheckLoadingCmdStatus(_cmd);
            }

            if (_cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
            {
                Trace.TraceError($"Move insert area to {location}", _cmd.ErrorCode, _cmd.ErrorMessage);
                UiThreadDispatcher.Dispatch(() =>
                {
                    var _messageBox = new CustomMessageBox("Error", _cmd.ErrorMessage ?? "", nameof(MoveInsertToLiftCmd), MessageButtons.Ok, MessageType.Error);
                    _messageBox.ShowDialog();
                }, DispatcherPriority.Normal);
                return;
            }


            //update front
            var _nctincab = LiftSlotList.Where(p => p.Location == location).FirstOrDefault();
            // A successful insert marks the target slot occupied, whatever its previous marker.
            _nctincab.IsNctOnSlot = NctIsOnLocation;
        }

        void RunMoveInsertToLift(LoaderLocation location)
        {
            try
            {
                ActionInProgress = true;
                MoveInsertToLiftCmd(location);
                _informationBar.Enqueue($"Move insert area to {location} terminated");
            }
            finally
            {
                ActionInProgress = false;
            }
        }

        void ExecuteMoveInsertToLift()
        {
            if (SelectedLiftSlot == null)
            {
                var _messageBox = new CustomMessageBox("Information", "Select a Lift slot", string.Empty, MessageButtons.Ok, MessageType.Information);
                _messageBox.ShowDialog();
                return;
            }

            Task.Run(() => RunMoveInsertToLift(SelectedLiftSlot.Location))
                .ContinueWith(t =>
                {
                    lock (_communicationService) // Threading issue with serial link on socket
                    {
                        ExceptionListener.ManageException(t, nameof(ExecuteMoveInsertToLift));
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
        }
        #endregion

        #region Return Retrive Area
        void MoveReturnToRetrieveAreaCmd(LoaderLocation location)
        {
            // Moves from the insert position straight outside by way of the given slot. No display
            // marker changes on success or on failure.
            var _cmd = _communicationService.MoveNctFromInsertToOutside(location, CallingMode.Blocking, true);

            while (_cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
            {
                Thread.Sleep(200);
                _cmd = _communicationService.CheckLoadingCmdStatus(_cmd);
            }

            if (_cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
            {
                Trace.TraceError($"Move insert area to outside by using free slot {location}", _cmd.ErrorCode, _cmd.ErrorMessage);
                UiThreadDispatcher.Dispatch(() =>
                {
                    var _messageBox = new CustomMessageBox("Error", _cmd.ErrorMessage ?? "", nameof(MoveReturnToRetrieveAreaCmd), MessageButtons.Ok, MessageType.Error);
                    _messageBox.ShowDialog();
                }, DispatcherPriority.Normal);
            }
        }

        void RunMoveReturnToRetrieveArea(LoaderLocation location)
        {
            try
            {
                ActionInProgress = true;
                MoveReturnToRetrieveAreaCmd(location);
                _informationBar.Enqueue("Move Insert area to Retrieve area terminated");
            }
            finally
            {
                ActionInProgress = false;
            }
        }

        void ExecuteMoveReturnToRetrieveArea()
        {
            if (SelectedLiftSlot == null)
            {
                // The null check here and the emptiness check below show the same message.
                var _messageBox = new CustomMessageBox("Information", "Select a Lift slot, free of NCT", string.Empty, MessageButtons.Ok, MessageType.Information);
                _messageBox.ShowDialog();
                return;
            }

            //Check if free
            var _selectslot = LiftSlotList.Where(p => p.Location == SelectedLiftSlot.Location).FirstOrDefault();

            // Only a slot whose marker equals NctIsNotOnLocation passes; a slot missing from the
            // list fails as well.
            if (_selectslot == null || _selectslot.IsNctOnSlot != NctIsNotOnLocation)
            {
                var _messageBox = new CustomMessageBox("Information", "Select a Lift slot, free of NCT", string.Empty, MessageButtons.Ok, MessageType.Information);
                _messageBox.ShowDialog();
                return;
            }

            Task.Run(() => RunMoveReturnToRetrieveArea(SelectedLiftSlot.Location))
                .ContinueWith(t =>
                {
                    lock (_communicationService) // Threading issue with serial link on socket
                    {
                        ExceptionListener.ManageException(t, nameof(ExecuteMoveReturnToRetrieveArea));
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        #endregion
        #endregion

        #region Barcode Readers

        void OnDetectedBarcodes(LoadingBarcodesPoco readBarcodes)
        {
            // Handles barcodes pushed by the service through the same display path as a manual
            // read. It runs on whichever thread raises the event.
            DisplayBarcodes(readBarcodes);
        }

        private void ExecuteReadBarcodes()
        {
            // Blanks the three fields on the UI thread first, so old codes are not mistaken for
            // the result of the new read while it runs.
            ClearDisplayBarcodes();

            Task.Run(() =>
            {
                try
                {
                    // The read runs on a worker thread. Exceptions are sent back to the UI thread
                    // for reporting, and the fields then stay blank.
                    var _readBarcodes = _communicationService.ReadBarcodes();
                    DisplayBarcodes(_readBarcodes);
                    _informationBar.Enqueue($"Barcodes read");
                }
                catch (Exception e)
                {
                    UiThreadDispatcher.DispatchAsync(() =>
                    {
                        ExceptionListener.ManageException(e, nameof(ExecuteReadBarcodes));
                    }, DispatcherPriority.Normal);
                }
            });
        }

        private void ExecuteSetupBCReaders()
        {
            try
            {
                // Runs synchronously on the calling thread. Failures are reported and not
                // rethrown.
                _communicationService.SetupBCReaders();
                _informationBar.Enqueue($"Barcode Readers configuration OK");
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteSetupBCReaders));
            }
        }

        void ClearDisplayBarcodes()
        {
            for (int i = 0; i < 3; i++)
            {
                Barcodes[i] = "";
            }
        }

        void DisplayBarcodes(LoadingBarcodesPoco readBC)
        {
            for (int i = 0; i < 3; i++)
            {
                // Example: readers returning "A1", "" and "B2" display "A1", "No read" and "B2".
                // Three entries are always read from readBC.Barcodes.
                Barcodes[i] = ((readBC.Barcodes[i] == "") ? "No read" : readBC.Barcodes[i]);
            }
        }

        private bool CanExecuteReadBarcodes()
        {
            // Both barcode commands are always enabled.
            return true;
        }

        #endregion

        internal void SubscribeToGlobalTimer()
        {
            // Polling starts only after this call. Calling it twice adds OnTick twice, so
            // subscribe and unsubscribe must be paired.
            _communicationService.GlobalTimer.Tick += OnTick;
        }

        internal void UnsubscribeToGlobalTimer()
        {
            _communicationService.GlobalTimer.Tick -= OnTick;
        }

        internal void ExportParameters(string fullName)
        {
            try
            {
                // Failures are reported through ExceptionListener and not rethrown, so callers get
                // no failure signal.
                _communicationService.ExportLoadingParameters(fullName);
                _informationBar.Enqueue("Export of loading parameters succeed!");
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExportParameters));
            }
        }

        internal void ImportParameters(string fullName)
        {
            try
            {
                _communicationService.ImportLoadingParameters(fullName);
                // After an import the stored positions are reloaded so the location buttons show
                // the imported values. A failed import skips the reload.
                GetLoadingLocations();
                _informationBar.Enqueue("Import loading parameters succeed!");
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ImportParameters));
            }
        }

        private bool CanExecuteLoadingEndurance()
        {
            // Same condition as the transfer commands, since a run performs those transfers.
            return _isMainServiceActived && !_actionInProgress && !_forkMovementInProgress;
        }

        private bool CanExecuteStopLoadingEndurance()
        {
            // Needs only the service flag; a click with no run in progress is handled by
            // ExecuteStopLoadingEndurance.
            return _isMainServiceActived;
        }



        private async Task RunLoadingEnduranceSequence()
        {
            // Both flags are set from the worker thread. ActionInProgress disables the transfers
            // and the run button for the whole run.
            ActionInProgress = true;
            EnduranceInProgress = true;
            EnduranceLoop = 0;

            try
            {
                // Example: a TotalEnduranceLoop of 3 runs cycles 1, 2 and 3, then breaks; 0 falls
                // back to 50000 cycles.
                uint Total = ((TotalEnduranceLoop != 0) ? TotalEnduranceLoop : 50000); // Limit for endurance loop
                // Cancellation is checked at the top of each cycle. Each Task.Delay also throws
                // OperationCanceledException as soon as the token is cancelled.
                while (!_enduranceLoadingToken.IsCancellationRequested)
                {
                    if(EnduranceLoop >= Total)
                    {
                        break;
                    }

                    EnduranceLoop++;

                    // Phase one inserts an NCT into every slot in list order. Each slot is
                    // selected first so its highlight shows on screen.
                    foreach (var _slot in LiftSlotList)
                    {
                        SelectedLiftSlot = _slot;
                        // The Cmd methods are called directly rather than the Run wrappers, so
                        // ActionInProgress stays true across the whole run instead of toggling per
                        // move.
                        MoveInsertToLiftCmd(SelectedLiftSlot.Location);
                        await Task.Delay(100, _enduranceLoadingToken.Token);
                    }

                    // Phase two moves each slot's NCT to the working area and straight back.
                    foreach (var _slot in LiftSlotList)
                    {
                        SelectedLiftSlot = _slot;
                        MoveLiftToWorkingAreaCmd(SelectedLiftSlot.Location);
                        await Task.Delay(100, _enduranceLoadingToken.Token);
                        MoveWorkingAreaToLiftCmd(SelectedLiftSlot.Location);
                        await Task.Delay(100, _enduranceLoadingToken.Token);
                    }

                    // Phase three returns every slot's NCT to the user. With 4 slots, one cycle
                    // makes 4 + 8 + 4 = 16 transfers and 17 delays of 100 ms.
                    foreach (var _slot in LiftSlotList)
                    {
                        SelectedLiftSlot = _slot;
                        MoveLiftToReturnUserCmd(SelectedLiftSlot.Location);
                        await Task.Delay(100, _enduranceLoadingToken.Token);
                    }

                    await Task.Delay(100, _enduranceLoadingToken.Token);
                }

            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // Any other exception ends the run and is reported. A transfer that only ends with
                // a bad status shows its message box, does not throw, and the loop continues.
                ExceptionListener.ManageException(e, nameof(RunLoadingEnduranceSequence));
            }
            finally
            {
                // Both flags are cleared however the run ends, which re-enables the buttons.
                ActionInProgress = false;
                EnduranceInProgress = false;
            }
        }

        private void ExecuteRunLoadingEndurance()
        {
            // A fresh token source is created for each run.
            _enduranceLoadingToken = new CancellationTokenSource();
            // The async sequence is blocked on inside a plain Task. Passing the token to the Task
            // constructor keeps the task from starting if cancellation comes first.
            _enduranceLoadingTask = new Task(() => RunLoadingEnduranceSequence().Wait(), _enduranceLoadingToken.Token);

            // The command returns at once; the run continues on its own task.
            _enduranceLoadingTask.Start();
        }

        private void ExecuteStopLoadingEndurance()
        {
            try
            {
                // Any exception from Cancel is ignored, including the one raised when no run has
                // created a token source yet. The cleanup in finally still happens.
                _enduranceLoadingToken.Cancel();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Waits up to 2 s for the task to end. The task is disposed only if it finished
                // within that time; otherwise the reference is simply dropped.
                if (_enduranceLoadingTask?.Wait(2000) == true)
                    _enduranceLoadingTask.Dispose();
                _enduranceLoadingTask = null;
                // The flags are reset here as well, so the buttons come back even while the
                // sequence is still finishing its current blocking transfer.
                EnduranceInProgress = false;
                ActionInProgress = false;
            }
        }
    }
}
