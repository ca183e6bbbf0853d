/*
 * Backs the optical service page by passing user actions to the communication service and the
 * robot wrapper, and by turning service events into bindable properties and chart data. Those
 * events include new images, flat-field corrections, auto-adjust steps, and connection and mode
 * changes. Long operations run on Task.Run, flag the robot wrapper's ProcessInProgress, poll the
 * returned command until it ends, and send faults to ExceptionListener. Most commands depend on
 * _isMainServiceActived and ProcessInProgress, so code that changes either re-raises
 * CanExecuteChanged. Periodic axis and LED temperature readings start only once
 * SubscribeToGlobalTimer attaches OnTick. Per-LED charts and LED lists are indexed by (int)ledId -
 * 1.
 */
using CommonData;
using CommonDataEnumTypes;
using CommunicationPocos;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;
using GalvoTro.WPF.Core.UiWorkerThread;
using LiveCharts;
using LiveCharts.Defaults;
using OpenCvSharp;
using ServiceSoftware.Helpers;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Resources.Helpers;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Utility;

namespace ServiceSoftware.Views.Optical
{
    /// <summary>
    /// Implements IDisposable to detach event handlers from the service and the wrappers. The
    /// global timer handler is attached and detached separately, through SubscribeToGlobalTimer and
    /// UnsubscribeToGlobalTimer.
    /// </summary>
    internal class OpticalViewModel : NotifierBase, IDisposable
    {
        // Fields
        // ------
        private RoboticLocation _selectedLocationWA;
        private string _warmupText;
        /// <summary>
        /// Holds one of the IncrementsRelativeMove strings. It is parsed to a float only when a
        /// relative move runs, so a bad value is reported at that point and not when it is set.
        /// </summary>
        private string _selectedIncrementValue;
        // Every FlashLedsID value but NA: the LEDs themselves.
        private static readonly FlashLedsID[] _leds = Enum.GetValues<FlashLedsID>().Where(l => l != FlashLedsID.NA).ToArray();
        /// <summary>
        /// Public field used as the out target of TryParseStrToFloat in both relative move
        /// commands. It keeps the last parsed step after each move.
        /// </summary>
        public float IncrementValueToSend;
        /// <summary>
        /// Refreshed from AxisGetPositionMm by UpdateLedAxisInfos, once at construction and then on
        /// each timer tick.
        /// </summary>
        private float _ledAxisCurrentPositionMm;
        private System.Windows.Media.Color _ledAxisHomeSensorColor;
        /// <summary>
        /// Result of AxisIsPositionOK. ExecuteAbsMoveLedAxis refuses to move while it is false.
        /// </summary>
        private bool _ledAxisInitState;
        private bool _ledAxisFreeWheelState;
        private string _moveLedAxisPosition;
        private float _measuredPixelSize;
        private float _currentPixelSize;
        private bool _pixelSizeAccepted;
        /// <summary>
        /// Written only by OnTick from the service's temperature reading. The activate and
        /// deactivate regulation commands read it, so at most one of them is enabled at a time.
        /// </summary>
        private bool _ledTemperatureRegulationActive;
        private System.Windows.Media.Color _ledTemperatureRegulationActiveColor;
        private readonly ICommunicationService _communicationService;
        private readonly IInformationBar _informationBar;
        /// <summary>
        /// Set through IsMainServiceActived by the connection and service status events. OnTick,
        /// most CanExecute methods and OnParametersSetChanged check it.
        /// </summary>
        private bool _isMainServiceActived;
        /// <summary>
        /// The bitmap bound to the view: either RawImageReceived or AutoAdjustedImageReceived,
        /// chosen by RefreshImage.
        /// </summary>
        private BitmapImage _bitmap;
        private int _captureDuration;
        private BitmapImage _bitmapPixelRatio;
        private float _currentLedsTemp;
        private bool _canSelectChip;
        private int _selectedChipType;
        private ObservableCollection<ILedElement> _ledsList;
        /// <summary>
        /// Both chart lists are built in the constructor with one chart per LED, at index
        /// (int)FlashLedsID - 1.
        /// </summary>
        private ObservableCollection<LedMeasuresChart> _ledPositionsChartsList;
        private ObservableCollection<LedMeasuresChart> _ledCurrentsChartsList;
        private bool _flatFielCalibrationOneChannelMode;
        private bool _autoAdjustLedPositionsOneLed;
        private bool _autoAdjustLedCurrentsOneLed;
        private bool _autoAdjustActivated;

        // Exported Commands
        // -----------------
        #region CaptureImage
        public IDelegateCommandLight CaptureImage { get; }
        public IDelegateCommandLight CaptureImageTriggered { get; }
        public IDelegateCommandLight StreamVideo { get; }
        public IDelegateCommandLight StopVideo { get; }

        /// <summary>
        /// Both robot move commands are re-evaluated whenever GetRobotWrapperProperties runs, that
        /// is, whenever the robot wrapper reports a property change.
        /// </summary>
        public IDelegateCommandLight MoveTileToCamera { get; }
        public IDelegateCommandLight MoveChipToWA { get; }
        public IDelegateCommandLight RefreshPage { get; }
        public IDelegateCommandLight LedAxisRelativeMoveNegative { get; }
        public IDelegateCommandLight LedAxisRelativeMovePositive { get; }
        public IDelegateCommandLight LedAxisInitDelegate { get; }
        public IDelegateCommandLight LedAxisGoHomeDelegate { get; }
        public IDelegateCommandLight LedAxisAbsMoveDelegate { get; }
        /// <summary>
        /// Free wheel and stop-hold are built without a CanExecute predicate, unlike the other axis
        /// commands.
        /// </summary>
        public IDelegateCommandLight LedAxisFreeWheelDelegate { get; }
        public IDelegateCommandLight LedAxisStopHoldDelegate { get; }

        public IDelegateCommandLight FlatFieldCalibration { get; }
        public IDelegateCommandLight FlatFieldStop { get; }

        public IDelegateCommandLight StartAutoAdjustLedPositions { get; }
        public IDelegateCommandLight StopAutoAdjustLedPositions { get; }

        public IDelegateCommandLight StartAutoAdjustLedCurrents { get; }
        public IDelegateCommandLight StopAutoAdjustLedCurrents { get; }

        public IDelegateCommandLight PowerMeasureRefresh { get; }

        public IDelegateCommandLight MeasurePixelRatio { get; }
        public IDelegateCommandLight SaveRatioPixel { get; }

        public IDelegateCommandLight ActivateLedsTemperatureRegulation { get; }
        public IDelegateCommandLight DeactivateLedsTemperatureRegulation { get; }
        #endregion
        /// <summary>
        /// Filled on the UI thread by OnFlatFieldNewCorrectionArrived, one entry per correction,
        /// and cleared when a flat-field calibration starts.
        /// </summary>
        public ObservableCollection<StackImages> StackImages { get; }
        public CalibrationProgressInformation CalibrationProgressInformation { get; }
        /// <summary>
        /// Each sequence (flat field, LED positions, LED currents) has its own progress object, so
        /// their progress bars are independent.
        /// </summary>
        public CalibrationProgressInformation AutoAdjustLedPositionsProgressInformation { get; }
        public CalibrationProgressInformation AutoAdjustLedCurrentsProgressInformation { get; }

        // Exported Values
        // ----------------
        public bool CanSelectChip 
        { 
            get => _canSelectChip;
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                // GetRobotWrapperProperties sets it to false while a chip is at a WA location.
                _canSelectChip = value; 
                Notify(nameof(CanSelectChip));
            }
        }

        /// <summary>
        /// Index into ChipTypeList, compared with ChipType values. Setting it rebuilds the chamber
        /// and tile-image name lists and resets both selections to -1, so the user must pick them
        /// again. The setter itself raises no change notification.
        /// </summary>
        public int SelectedChipType
        {
            get => _selectedChipType; 
            set
            {
                _selectedChipType = value;
                // Cleared first, so a chip type other than Ruby or S4NiO leaves both lists empty.
                TileChambersList.Clear();
                TileImagesIDList.Clear();
                // -1 marks "nothing selected", which ExecuteMoveTileToCamera rejects.
                SelectedTileChamber = -1;
                SelectedImageID = -1;
                
                if(_selectedChipType == (int)CommonDataEnumTypes.ChipType.Ruby)
                {
                    // Enum.GetNames lists names in value order, so a list index is the position of
                    // the name. Code elsewhere casts the index straight back to the enum, which
                    // matches only when the enum values run 0, 1, 2 and so on.
                    foreach (var chamber in Enum.GetNames(typeof(RubyChamber)))
                    {
                        TileChambersList.Add(chamber);
                    }
                    foreach (var tileId in Enum.GetNames(typeof(RubyTileImage)))
                    {
                        TileImagesIDList.Add(tileId);
                    }
                }

                // A separate if, not else-if. One value can still match at most one of the two
                // checks.
                if (_selectedChipType == (int)CommonDataEnumTypes.ChipType.S4NiO)
                {
                    foreach (var chamber in Enum.GetNames(typeof(S4NiOChamber)))
                    {
                        TileChambersList.Add(chamber);
                    }
                    foreach (var tileId in Enum.GetNames(typeof(S4NiOTileImage)))
                    {
                        TileImagesIDList.Add(tileId);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the stored RoboticLocation to the index 0, 1 or 2 used by the view, so
        /// WorkingTray_2 reads as 1. Any other location or index posts "Invalid WA!" on the
        /// information bar and throws InvalidEnumArgumentException.
        /// </summary>
        public int SelectedLocationWA
        {
            get
            {
                switch (_selectedLocationWA)
                {
                    case RoboticLocation.WorkingTray_1:
                        return 0;
                    case RoboticLocation.WorkingTray_2:
                        return 1;
                    case RoboticLocation.WorkingTray_3:
                        return 2;
                    default:
                        _informationBar.Enqueue("Invalid WA!");
                        throw new InvalidEnumArgumentException();
                }
            }
            // The setter does not notify. GetRobotWrapperProperties uses it to mirror the robot's
            // current WA location.
            set
            {
                switch (value)
                {
                    case 0:
                        _selectedLocationWA = RoboticLocation.WorkingTray_1;
                        return;
                    case 1:
                        _selectedLocationWA = RoboticLocation.WorkingTray_2;
                        return;
                    case 2:
                        _selectedLocationWA = RoboticLocation.WorkingTray_3;
                        return;
                    default:
                        _informationBar.Enqueue("Invalid WA!");
                        throw new InvalidEnumArgumentException();
                }
            }
        }

        /// <summary>
        /// Recomputed on every read. Its index order is the one SelectedChipType compares against.
        /// </summary>
        public string[] ChipTypeList => Enum.GetNames(typeof(CommonDataEnumTypes.ChipType));

        /// <summary>
        /// SelectedTileChamber and SelectedImageID are plain auto-properties, so values set from
        /// code (by SelectedChipType or GetRobotWrapperProperties) raise no change notification.
        /// </summary>
        public ObservableCollection<string> TileChambersList { get; set; }
        public int SelectedTileChamber { get; set; }
        public ObservableCollection<string> TileImagesIDList { get; set; }
        public int SelectedImageID { get; set; }

        /// <summary>
        /// Written by OnTick from ReadLedsTemperatures and compared there with the regulation
        /// bounds.
        /// </summary>
        public float CurrentLedsTemp
        {
            get => _currentLedsTemp;
            set
            {
                if (_currentLedsTemp == value) return;
                _currentLedsTemp = value;
                Notify(nameof(CurrentLedsTemp));
            }
        }

        /// <summary>
        /// Set by UpdateWarmupText. It is empty outside Service mode.
        /// </summary>
        public string WarmupText
        {
            get => _warmupText;
            set
            {
                if (_warmupText == value) return;
                _warmupText = value;
                Notify(nameof(WarmupText));
            }
        }

        public string SelectedIncrementValue
        {
            get => _selectedIncrementValue;
            set
            {
                if (_selectedIncrementValue == value) return;
                _selectedIncrementValue = value;
                Notify(nameof(SelectedIncrementValue));
            }
        }

        /// <summary>
        /// Relative step sizes passed to AxisRelativeMoveMm, so they are in millimetres. The
        /// constructor selects "1.0".
        /// </summary>
        public string[] IncrementsRelativeMove => new[] { "0.001", "0.01", "0.1", "1.0", "10.0" };

        public float LedAxisCurrentPositionMm
        {
            get => _ledAxisCurrentPositionMm;
            set
            {
                if (_ledAxisCurrentPositionMm == value)
                    return;

                _ledAxisCurrentPositionMm = value;
                Notify(nameof(LedAxisCurrentPositionMm));
            }
        }

        /// <summary>
        /// Green while the home sensor reports active, gray otherwise. Set on each timer tick.
        /// </summary>
        public System.Windows.Media.Color LedAxisHomeSensorColor
        {
            get => _ledAxisHomeSensorColor;
            set
            {
                if (_ledAxisHomeSensorColor == value)
                    return;

                _ledAxisHomeSensorColor = value;
                Notify(nameof(LedAxisHomeSensorColor));
            }
        }

        /// <summary>
        /// Refreshed by UpdateLedAxisInfos. ExecuteAbsMoveLedAxis throws ManagedException while it
        /// is false.
        /// </summary>
        public bool LedAxisInitState
        {
            get => _ledAxisInitState;
            set
            {
                if (_ledAxisInitState == value)
                    return;

                _ledAxisInitState = value;
                Notify(nameof(LedAxisInitState));
            }
        }

        public bool LedAxisFreeWheelState
        {
            get => _ledAxisFreeWheelState;
            set
            {
                if (_ledAxisFreeWheelState == value)
                    return;

                _ledAxisFreeWheelState = value;
                Notify(nameof(LedAxisFreeWheelState));
            }
        }

        /// <summary>
        /// Text typed by the user, or placed by SetTargetPosAndMove when a chart asks for a move.
        /// It is parsed only when the absolute move executes.
        /// </summary>
        public string MoveLedAxisPosition
        {
            get => _moveLedAxisPosition;
            set
            {
                if (_moveLedAxisPosition == value)
                    return;

                _moveLedAxisPosition = value;
                Notify(nameof(MoveLedAxisPosition));
            }
        }

        public ObservableCollection<ILedElement> LedsList
        {
            get => _ledsList;
            set
            {
                // A null assignment is ignored, so this setter never replaces the collection with
                // null.
                if (value == null)
                    return;

                _ledsList = value;
                Notify(nameof(LedsList));
            }
        }

        public ObservableCollection<LedMeasuresChart> LedPositionsChartsList
        {
            get => _ledPositionsChartsList;
            set
            {
                // Null is ignored, like in the other list setters, so the constructor-built charts
                // stay in place.
                if(value==null)
                    return;

                _ledPositionsChartsList = value;
                Notify(nameof(LedPositionsChartsList));
            }
        }
        
        public ObservableCollection<LedMeasuresChart> LedCurrentsChartsList
        {
            get => _ledCurrentsChartsList;
            set
            {
                if (value == null)
                    return;
                _ledCurrentsChartsList = value;
                Notify(nameof(LedCurrentsChartsList));
            }
        }

        
        /// <summary>
        /// Shared parameter wrapper. Its PropertyChanged resends camera settings to the service,
        /// and its LedsList and SelectedLed choose the LED for captures, video, flat field and
        /// auto-adjust.
        /// </summary>
        public Helpers.IOpticalPropertySetWrapper CurrentOpticalParameterSet { get; }
        /// <summary>
        /// Robot state shared with other parts of the program. ProcessInProgress is written here
        /// around each long operation and read by most CanExecute methods.
        /// </summary>
        public Helpers.IRobotPropertyWrapper _robotPropertyWrapper { get; }

        public bool IsMainServiceActived
        {
            get => _isMainServiceActived;
            set
            {
                if (_isMainServiceActived == value) return;
                _isMainServiceActived = value;
                Notify(nameof(IsMainServiceActived));
            }
        }

        /// <summary>
        /// Computed on read. Its change notification is raised only by SetProcessInProgress, not
        /// when IsMainServiceActived changes.
        /// </summary>
        public bool OpticalModuleEnabled
        {
            get => _isMainServiceActived && !_robotPropertyWrapper.ProcessInProgress;
        }

        public BitmapImage ImageDisplayed
        {
            get => _bitmap;
            set
            {
                if (_bitmap == value) return;
                _bitmap = value;
                Notify(nameof(ImageDisplayed));
            }
        }

        /// <summary>
        /// Capture time reported with each new image, copied by OnNewImageArrived.
        /// </summary>
        public int CaptureDuration
        {
            get => _captureDuration;
            set
            {
                if (_captureDuration == value) return;
                _captureDuration = value;
                Notify(nameof(CaptureDuration));
            }
        }

        /// <summary>
        /// Both versions of the latest camera image are kept, so toggling AutoAdjustActivated
        /// changes the display without processing the frame again.
        /// </summary>
        private BitmapImage RawImageReceived { get; set; }
        private BitmapImage AutoAdjustedImageReceived { get; set; }

        /// <summary>
        /// For FlatField calibration, calibrate one channel, else calibrate all channels
        /// </summary>
        public bool FlatFieldCalibrationOneChannelMode
        {
            get => _flatFielCalibrationOneChannelMode;
            set
            {
                // Notifies on every assignment. ExecuteFlatFieldCalibration reads the backing
                // field when it starts, to choose one LED or -1.
                _flatFielCalibrationOneChannelMode = value;
                Notify(nameof(FlatFieldCalibrationOneChannelMode));
            }
        }

        /// <summary>
        /// When true, the position sequence runs for the selected LED only; when false it runs for
        /// every LED, with id -1.
        /// </summary>
        public bool AutoAdjustLedsPositionsOneLed
        {
            get => _autoAdjustLedPositionsOneLed;
            set
            {
                _autoAdjustLedPositionsOneLed = value;
                Notify(nameof(AutoAdjustLedsPositionsOneLed));
            }
        }

        /// <summary>
        /// Also read by ExecutePowerMeasureRefresh, which measures either the selected LED or every
        /// LED according to this option.
        /// </summary>
        public bool AutoAdjustLedsCurrentsOneLed
        {
            get => _autoAdjustLedCurrentsOneLed;
            set
            {
                _autoAdjustLedCurrentsOneLed = value;
                Notify(nameof(AutoAdjustLedsCurrentsOneLed));
            }
        }

        /// <summary>
        /// Handler of the service's NewImage event. It converts the frame to both display versions
        /// and shows the one that matches AutoAdjustActivated.
        /// </summary>
        public void OnNewImageArrived(ImagePoco img)
        {
            UpdateDisplayImage(img.CapturedImage.Image, img.CapturedImage.Width, img.CapturedImage.Height);
            CaptureDuration = img.CapturedImage.CaptureDuration;
        }
        /// <summary>
        /// Switching the mode updates ImageDisplayed at once from the stored images. Before any
        /// image has arrived, both are null.
        /// </summary>
        public bool AutoAdjustActivated
        {
            get => _autoAdjustActivated;
            set
            {
                _autoAdjustActivated = value;
                RefreshImage();
                Notify(nameof(AutoAdjustActivated));
            }
        }

        private void RefreshImage()
        {
            ImageDisplayed = _autoAdjustActivated ? AutoAdjustedImageReceived : RawImageReceived;
        }

        #region PowerMeter
        /// <summary>
        /// Last known instrument mode. It is Unknown while disconnected and updated by
        /// OnInstrumentModeChanged. UpdateWarmupText queries the warm-up state only in Service
        /// mode.
        /// </summary>
        private CommonDataEnumTypes.InstrumentMode _instrumentMode;
        
        /// <summary>
        /// Created last in the constructor with this instance. The auto-adjust handlers write its
        /// PowerMeterValue.
        /// </summary>
        private readonly PowerMeterViewModel _powerMeterVM;
        public PowerMeterViewModel PowerMeterViewModel => _powerMeterVM;

        /// <summary>
        /// Latest ratio from a pixel-ratio measurement. ExecuteSaveRatioPixel sends this value to
        /// the service.
        /// </summary>
        public float MeasuredPixelSize
        {
            get => _measuredPixelSize;
            set
            {
                if (_measuredPixelSize == value) return;
                _measuredPixelSize = value;
                Notify(nameof(MeasuredPixelSize));
            }
        }

        /// <summary>
        /// Ratio currently stored by the service. It is read at construction and again after each
        /// save.
        /// </summary>
        public float CurrentPixelSize
        {
            get => _currentPixelSize;
            set
            {
                if (_currentPixelSize == value) return;
                _currentPixelSize = value;
                Notify(nameof(CurrentPixelSize));
            }
        }
        /// <summary>
        /// Acceptance flag returned with the latest ratio measurement.
        /// </summary>
        public bool PixelSizeAccepted
        {
            get => _pixelSizeAccepted;
            set
            {
                if (_pixelSizeAccepted == value) return;
                _pixelSizeAccepted = value;
                Notify(nameof(PixelSizeAccepted));
            }
        }

        public BitmapImage ImagePixelRatio
        {
            get => _bitmapPixelRatio;
            set
            {
                if (_bitmapPixelRatio == value) return;
                _bitmapPixelRatio = value;
                Notify(nameof(ImagePixelRatio));
            }
        }

        /// <summary>
        /// Its setter is where both regulation commands re-check CanExecute. Gray means inactive,
        /// and green or orange mean active, so every change of _ledTemperatureRegulationActive also
        /// changes this colour and triggers the re-check.
        /// </summary>
        public Color LedTemperatureRegulationActiveColor
        {
            get => _ledTemperatureRegulationActiveColor;
            set
            {
                if (_ledTemperatureRegulationActiveColor == value) return;
                _ledTemperatureRegulationActiveColor = value;
                ActivateLedsTemperatureRegulation.RaiseCanExecuteChanged();
                DeactivateLedsTemperatureRegulation.RaiseCanExecuteChanged();
                Notify(nameof(LedTemperatureRegulationActiveColor));
            }
        }
        #endregion

        /// <summary>
        /// Exposed for the view's menus. It is not used elsewhere in this class.
        /// </summary>
        public IMenuAdapterHolder MenuAdapterHolder { get; }

        // Constructor
        // ===========
        public OpticalViewModel(ICommunicationService communicationService, IInformationBar informationBar, IOpticalPropertySetWrapper opticalPropertySetWrapper, IRobotPropertyWrapper robotPropertyWrapper, IMenuAdapterHolder menuAdapterHolder)
        {
            _communicationService = communicationService;
            _informationBar = informationBar;
            MenuAdapterHolder = menuAdapterHolder;

            // All four capture and video commands share CanExecuteCaptureImage, so they are all
            // disabled while a process runs or the service is inactive.
            CaptureImage = new DelegateCommandLight(ExecuteCaptureImageWithoutFlash, CanExecuteCaptureImage);
            CaptureImageTriggered = new DelegateCommandLight(ExecuteCaptureImageWithFlash, CanExecuteCaptureImage);
            StreamVideo = new DelegateCommandLight(ExecuteStreamVideo, CanExecuteCaptureImage);
            StopVideo = new DelegateCommandLight(StopStreamVideo, CanExecuteCaptureImage);

            MoveTileToCamera = new DelegateCommandLight(ExecuteMoveTileToCamera, CanExecuteMoveTileToCamera);
            MoveChipToWA = new DelegateCommandLight(ExecuteMoveChipToWA, CanExecuteMoveChipToWA);

            LedAxisRelativeMoveNegative = new DelegateCommandLight(ExecuteNegativeRelativeMoveLedAxis, CanExecuteLedAxisMove);
            LedAxisRelativeMovePositive = new DelegateCommandLight(ExecutePositiveRelativeMoveLedAxis, CanExecuteLedAxisMove);
            LedAxisInitDelegate = new DelegateCommandLight(ExecuteInitLedAxis, CanExecuteLedAxisMove);
            LedAxisGoHomeDelegate = new DelegateCommandLight(ExecuteGoHomeLedAxis, CanExecuteLedAxisMove);
            LedAxisAbsMoveDelegate = new DelegateCommandLight(ExecuteAbsMoveLedAxis, CanExecuteLedAxisMove);
            LedAxisFreeWheelDelegate = new DelegateCommandLight(ExecuteFreeWheelLedAxis);
            LedAxisStopHoldDelegate = new DelegateCommandLight(ExecuteStopHoldLedAxis);

            // Stopping flat field needs only an active service, so it stays enabled while the
            // calibration holds ProcessInProgress.
            FlatFieldCalibration = new DelegateCommandLight(ExecuteFlatFieldCalibration, CanExecuteFlatFieldCalibration);
            FlatFieldStop = new DelegateCommandLight(ExecuteFlatFieldStop, CanExecuteFlatFieldStop);

            StartAutoAdjustLedPositions = new DelegateCommandLight(ExecuteStartAutoAdjustLedPositions, CanExecuteStartAutoAdjustLedPositions);
            StopAutoAdjustLedPositions = new DelegateCommandLight(ExecuteStopAutoAdjustLedPositions, CanExecuteStopAutoAdjustLed);

            StartAutoAdjustLedCurrents = new DelegateCommandLight(ExecuteStartAutoAdjustLedCurrents, CanExecuteStartAutoAdjustLedCurrents);
            StopAutoAdjustLedCurrents = new DelegateCommandLight(ExecuteStopAutoAdjustLedCurrents, CanExecuteStopAutoAdjustLed);

            PowerMeasureRefresh = new DelegateCommandLight(ExecutePowerMeasureRefresh);

            MeasurePixelRatio = new DelegateCommandLight(ExecuteMeasurePixelRatio, CanExecuteMeasurePixelRatio);
            SaveRatioPixel = new DelegateCommandLight(ExecuteSaveRatioPixel, CanExecuteSaveRatioPixel);

            ActivateLedsTemperatureRegulation = new DelegateCommandLight(ExecuteActivateLedsTemperatureRegulation, CanExecuteActivateLedsTemperatureRegulation);
            DeactivateLedsTemperatureRegulation = new DelegateCommandLight(ExecuteDeactivateLedsTemperatureRegulation, CanExecuteDeactivateLedsTemperatureRegulation);

            // The tile lists must exist before SelectedChipType is set, because its setter clears
            // and fills them.
            TileChambersList = new ObservableCollection<string>();
            TileImagesIDList = new ObservableCollection<string>();
            SelectedChipType = (int)CommonDataEnumTypes.ChipType.Ruby;
            CanSelectChip = true;
            SelectedIncrementValue = "1.0";
            // Gray matches the initial inactive regulation state. The setter calls
            // RaiseCanExecuteChanged on the regulation commands, so those commands must already be
            // created above.
            LedTemperatureRegulationActiveColor = Colors.Gray;
            // Default WA location before the robot wrapper is read. GetRobotWrapperProperties
            // below may overwrite it.
            _selectedLocationWA = RoboticLocation.WorkingTray_1;
            // Reads the axis once, so the page has position and state before the first timer tick.
            // A failure is reported through ExceptionListener and does not abort construction.
            UpdateLedAxisInfos();
            
            // Both wrappers are stored before GetRobotWrapperProperties runs, because it reads
            // both of them.
            CurrentOpticalParameterSet = opticalPropertySetWrapper;
            _robotPropertyWrapper = robotPropertyWrapper;
            CurrentOpticalParameterSet.PropertyChanged += OnOpticalParameterSetPropertyChanged;
            _robotPropertyWrapper.RobotPropertyChanged += RobotPropertyWrapperPropertyChanged;
            GetRobotWrapperProperties();

            // Each LED element gets callbacks for its save-current and save-position actions. Each
            // callback receives that LED's id.
            for (int i = 0; i < CurrentOpticalParameterSet.LedsList.Count; i++)
            {
                CurrentOpticalParameterSet.LedsList[i].ExecuteSaveLedNCurrent = ExecuteSaveLEDCurrent;
                CurrentOpticalParameterSet.LedsList[i].ExecuteSaveLedNPosition = ExecuteSaveLEDPosition;
            }
            
            // Applies the current connection state before subscribing, so parameters, instrument
            // mode and warm-up text load even if no ConnectionChanged event ever comes. Through
            // RefreshScreen this also clears the robot wrapper's ProcessInProgress.
            OnConnectionChanged(_communicationService.IsMainServiceActive());
            _communicationService.ConnectionChanged += OnConnectionChanged;
            _communicationService.MainServiceStatusChanged += OnMainServiceStatusChanged;
            _communicationService.InstrumentModeChanged += OnInstrumentModeChanged;
            _communicationService.ParametersSetChanged += OnParametersSetChanged;
            _communicationService.NewImage += OnNewImageArrived;
            _communicationService.FlatFieldCalibrationProgress += OnFlatFieldCalibrationProgressChanged;
            _communicationService.FlatFieldCalibrationNewCorrection += OnFlatFieldNewCorrectionArrived;
            _communicationService.NewValueAutoAdjustLedPositions += OnNewValueAutoAdjustLedPositions;
            _communicationService.NewValueAutoAdjustLedCurrents += OnNewValueAutoAdjustLedCurrents;
            _communicationService.OpticalExceptionOccured += OnExceptionOccured;

            // StackImages receives one entry per flat-field correction.
            StackImages = new ObservableCollection<StackImages>();
            CalibrationProgressInformation = new CalibrationProgressInformation();

            AutoAdjustLedPositionsProgressInformation = new CalibrationProgressInformation();
            AutoAdjustLedCurrentsProgressInformation = new CalibrationProgressInformation();
            _ledPositionsChartsList = new ObservableCollection<LedMeasuresChart>();
            _ledCurrentsChartsList = new ObservableCollection<LedMeasuresChart>();
            // One positions chart and one currents chart are added per LED (every FlashLedsID
            // value but NA), in enum order. Later code indexes both lists with (int)ledId - 1,
            // which assumes the LED ids run 1, 2, 3 and so on without gaps. FirstOrDefault throws
            // a NullReferenceException here if LedsList has no element for an id.
            int chartIndex = 0;
            foreach (FlashLedsID led in _leds)
            {
                _ledPositionsChartsList.Add(new LedMeasuresChart());
                _ledPositionsChartsList[chartIndex].Name = CurrentOpticalParameterSet.LedsList.FirstOrDefault(a => a.FlashLedID == led).LedName;
                // Position charts hold (position, power) points, while current charts hold plain
                // float sequences.
                _ledPositionsChartsList[chartIndex].LedMeasuresSeries[LedMeasuresChart.PowerSerieID].Values = new ChartValues<ObservablePoint>();
                _ledPositionsChartsList[chartIndex].ExecuteMoveAbsLedAxis = SetTargetPosAndMove;

                _ledCurrentsChartsList.Add(new LedMeasuresChart());
                _ledCurrentsChartsList[chartIndex].Name = CurrentOpticalParameterSet.LedsList.FirstOrDefault(a => a.FlashLedID == led).LedName;
                _ledCurrentsChartsList[chartIndex].LedMeasuresSeries[LedMeasuresChart.PowerSerieID].Values = new ChartValues<float>();
                // Current charts get a second series named "Target", addressed by
                // LedCurrentsChart.TargetPowerID, which holds each step's set point.
                _ledCurrentsChartsList[chartIndex].AddSerie("Target");
                _ledCurrentsChartsList[chartIndex].LedMeasuresSeries[LedCurrentsChart.TargetPowerID].Values = new ChartValues<float>();
                chartIndex++;
            }

            // Initial pixel ratio, read synchronously from the service during construction.
            var ratio = _communicationService.GetRatioImageParameter();
            CurrentPixelSize = ratio.Ratio;

            // Created after the charts and given this view model.
            _powerMeterVM = new PowerMeterViewModel(this, communicationService);

            ChartValFormatter = value => Math.Round((float)value, 1).ToString();
        }

        /// <summary>
        /// Any robot wrapper change re-reads all mirrored robot state.
        /// </summary>
        private void RobotPropertyWrapperPropertyChanged(object sender, PropertyChangedEventArgs e) => GetRobotWrapperProperties();

        /// <summary>
        /// While a chip sits at a WA location, the tile selections follow TileOnCamera,
        /// SelectedLocationWA follows the location, and chip selection is locked. Without a chip,
        /// chip selection is unlocked and the tile selections keep their values. It then re-enables
        /// LED selection and re-evaluates the move commands.
        /// </summary>
        private void GetRobotWrapperProperties()
        {
            if (_robotPropertyWrapper.ChipWALocation.HasValue)
            {
                if (_robotPropertyWrapper.TileOnCamera.HasValue)
                {
                    // The enum values are stored directly as list indices, matching the lists
                    // built from enum names.
                    var (chamber, tile) = _robotPropertyWrapper.TileOnCamera.Value;
                    SelectedTileChamber = (int)chamber;
                    SelectedImageID = (int)tile;
                }
                switch (_robotPropertyWrapper.ChipWALocation.Value)
                {
                    case RoboticLocation.WorkingTray_1:
                        SelectedLocationWA = 0;
                        break;
                    case RoboticLocation.WorkingTray_2:
                        SelectedLocationWA = 1;
                        break;
                    case RoboticLocation.WorkingTray_3:
                        SelectedLocationWA = 2;
                        break;
                    default:
                        // Any other location posts the message and throws, before CanSelectChip
                        // and the command states are updated.
                        _informationBar.Enqueue("Invalid WA!");
                        throw new InvalidEnumArgumentException();
                }
                CanSelectChip = false;
            }
            else
            {
                CanSelectChip = true;
            }

            // ExecuteStreamVideo disables the selected LED while streaming, and StopStreamVideo
            // re-enables it in the same way.
            CurrentOpticalParameterSet.EnableSelectedLed();

            // Raise can execute changed after removing the chip from WA 
            MoveTileToCamera.RaiseCanExecuteChanged();
            MoveChipToWA.RaiseCanExecuteChanged();
            LedAxisRelativeMoveNegative.RaiseCanExecuteChanged();
            LedAxisRelativeMovePositive.RaiseCanExecuteChanged();
        }

        // Methods
        // =======

        #region Dispose
        public void Dispose()
        {
            // Detaches handlers from the communication service and both wrappers, so they stop
            // calling into this instance after the page is discarded.
            _communicationService.ConnectionChanged -= OnConnectionChanged;
            _communicationService.MainServiceStatusChanged -= OnMainServiceStatusChanged;
            CurrentOpticalParameterSet.PropertyChanged -= OnOpticalParameterSetPropertyChanged;
            _robotPropertyWrapper.RobotPropertyChanged -= RobotPropertyWrapperPropertyChanged;
            _communicationService.ParametersSetChanged -= OnParametersSetChanged;
            _communicationService.NewImage -= OnNewImageArrived;
            _communicationService.FlatFieldCalibrationProgress -= OnFlatFieldCalibrationProgressChanged;
            _communicationService.FlatFieldCalibrationNewCorrection -= OnFlatFieldNewCorrectionArrived;
            _communicationService.OpticalExceptionOccured -= OnExceptionOccured;
        }
        #endregion
        #region Timer
        /// <summary>
        /// Timer handler attached by SubscribeToGlobalTimer. It does nothing while the main service
        /// is inactive. Otherwise it refreshes axis state, the home sensor colour, LED temperature
        /// and regulation colour, and then the warm-up text.
        /// </summary>
        private void OnTick(object? sender, EventArgs e)
        {
            if (!_isMainServiceActived) return;

            // An exception stops the rest of this tick's updates. The next tick tries every
            // reading again.
            try
            {
                UpdateLedAxisInfos();
                LedAxisHomeSensorColor = _communicationService.AxisHomeSensorActive(RoboticAxisID.OpticalAxisLeds)
                    ? Colors.Green
                    : Colors.Gray;

                var temperatureInfo = _communicationService.ReadLedsTemperatures();
                CurrentLedsTemp = temperatureInfo.LedsTemperature;
                // Must be stored before the colour is set, because the colour setter re-evaluates
                // the commands that read this flag.
                _ledTemperatureRegulationActive = temperatureInfo.IsRegulationActive;

                if (_ledTemperatureRegulationActive == false)
                {
                    LedTemperatureRegulationActiveColor = Colors.Gray;
                }
                else
                {
                    // Green when the reading lies within [LedsTemperatureMin, LedsTemperatureMax],
                    // bounds included, and orange otherwise. With min 24 and max 26, a reading of
                    // 26.0 is green and 26.1 is orange.
                    LedTemperatureRegulationActiveColor =
                        CurrentLedsTemp >= temperatureInfo.LedsTemperatureMin &&
                        CurrentLedsTemp <= temperatureInfo.LedsTemperatureMax
                        ? Colors.Green : Colors.Orange;
                }

                UpdateWarmupText();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks the service for the warm-up state only in Service mode. Every other mode, including
        /// Unknown while disconnected, shows an empty text.
        /// </summary>
        private void UpdateWarmupText()
        {
            if(_instrumentMode == CommonDataEnumTypes.InstrumentMode.Service)
            {
                var isWarmedUp = _communicationService.GetWarmupState();
                WarmupText = isWarmedUp ? "Warm-up complete" : "Warm-up in progress";
            }
            else
            {
                WarmupText = string.Empty;
            }
        }
        #endregion

        /// <summary>
        /// Any optical exception reported by the service stops the video stream and re-enables LED
        /// selection.
        /// </summary>
        private void OnExceptionOccured(ExceptionPoco obj) => StopStreamVideo();

        #region ParameterSet
        /// <summary>
        /// Parameter sets pushed by the service are applied only while the main service is active.
        /// </summary>
        private void OnParametersSetChanged(CameraParametersPoco obj)
        {
            if (_isMainServiceActived)
            {
                CurrentOpticalParameterSet.LoadParameterSet(obj);
            }
        }
        #endregion

        #region Video

        /// <summary>
        /// Throws before any request if no LED is selected. The stream uses the selected LED's
        /// current and id, and LED selection stays disabled until StopStreamVideo.
        /// </summary>
        private void ExecuteStreamVideo()
        {
            CheckSelectedLed();
            int currentInLed = CurrentOpticalParameterSet.SelectedLed.CurrentValue;
            int selectedLed = (int)CurrentOpticalParameterSet.SelectedLed.FlashLedID;
            _communicationService.StartVideoStream(currentInLed, selectedLed);
            CurrentOpticalParameterSet.IsSelectedLedEnabled = false;
        }

        /// <summary>
        /// Public so that other code can stop the stream. It re-enables LED selection before asking
        /// the service to stop.
        /// </summary>
        public void StopStreamVideo()
        {
            CurrentOpticalParameterSet.EnableSelectedLed();
            _communicationService.StopVideoStream();
        }
        #endregion

        #region Calibration

        /// <summary>
        /// Forwards the service's step and channel values unchanged to the bound progress object.
        /// </summary>
        private void OnFlatFieldCalibrationProgressChanged(FlatFieldCalibrationProgressPoco obj) =>
            CalibrationProgressInformation.UpdateProgressInformation(obj.CurrentStep, obj.StepCount, obj.ChannelCalibrationCount, obj.LedInProgress);

        /// <summary>
        /// Builds the bitmap and the stack entry on the UI thread, because StackImages is bound to
        /// the view.
        /// </summary>
        private void OnFlatFieldNewCorrectionArrived(FlatFieldNewCorrectionPoco obj)
        {
            UiThreadDispatcher.Dispatch(() =>
            {
                BitmapImage? image = null;
                if (obj.Image != null) // if image == null then it's the final image
                {
                    image = GetRawBitmapImageFromByteArray(obj.Image.Image, obj.Image.Width, obj.Image.Height).GetBitmapImageAndDispose();
                }
                // The entry is labelled with the channel's enum name and carries the statistics
                // next to their acceptable limits.
                var stack = new StackImages() { Image = image, LedName = obj.Channel.ToString() };
                stack.UpdateFlatFieldStatistics(obj.ImageMaxRatio, obj.AcceptableRatio, obj.ImageAverage, obj.AcceptableAverageValue, obj.SaturatedPixelsRatio, obj.AcceptableSaturatedPixelsRatio, obj.CVHomogeneity, obj.AcceptableCVHomogeneity);
                StackImages.Add(stack);
            }, DispatcherPriority.Normal);

            // Counts only entries that carry an image, so the final null-image entry adds nothing.
            // Three corrections plus the final entry give a count of 3.
            CalibrationProgressInformation.UpdateChannelsProgressInformation(StackImages.Count(a => a.Image != null));
        }

        private bool CanExecuteFlatFieldCalibration() => _isMainServiceActived && !_robotPropertyWrapper.ProcessInProgress;

        private bool CanExecuteFlatFieldStop() => _isMainServiceActived;

        /// <summary>
        /// Shared by the flat-field, position and current sequences. Each stop command sets it and
        /// each start clears it, and a sequence checks it after polling ends to reset its progress.
        /// </summary>
        private bool _stopAskByUser;
        private void ExecuteFlatFieldStop()
        {
            _stopAskByUser = true;
            _communicationService.StopFlatFieldSequence(); 
        }

        /// <summary>
        /// Throws first if one-channel mode has no selected LED. The rest runs on a pool thread: it
        /// sets the process flag, resets progress, clears StackImages, launches for the selected
        /// LED or all (-1), and polls every 200 ms. A failure shows an error box. The finally block
        /// clears the flag on every path, and task exceptions reach ExceptionListener through the
        /// faulted continuation.
        /// </summary>
        private void ExecuteFlatFieldCalibration()
        {
            // check selected led, an exception is thrown if no LED is selected
            if (_flatFielCalibrationOneChannelMode)
            {
                CheckSelectedLed();
            }
            
            CommunicationPocos.RoboticCmdPoco? cmd = null;
            Task.Run(() =>
            {
                try
                {
                    SetProcessInProgress(true);
                    _stopAskByUser = false;
                    CalibrationProgressInformation.UpdateProgressInformation(0, 0, 0, string.Empty);
                    CalibrationProgressInformation.UpdateChannelsProgressInformation(0);
                    UiThreadDispatcher.Dispatch(() =>
                    {
                        StackImages.Clear();
                    }, DispatcherPriority.Normal);

                    int selectedLed;
                    if (_flatFielCalibrationOneChannelMode)
                    {
                        selectedLed = (int)CurrentOpticalParameterSet.SelectedLed.FlashLedID;
                    }
                    else
                    {
                        selectedLed = -1;
                    }
                    // 1 - Start FlatField calibration
                    cmd = _communicationService.LaunchFlatFieldCalibration(selectedLed);
                    // A null command means nothing was started. The finally block still clears the
                    // process flag.
                    if (cmd == null) return;
                    // Polling stops on any status other than CmdInProgress.
                    while (cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                    {
                        Thread.Sleep(200);
                        cmd = _communicationService.CheckRobotCmdStatus(cmd);
                    }

                    // After a user stop, progress is reset to zero. The status check below still
                    // runs afterwards.
                    if (_stopAskByUser)
                    {
                        CalibrationProgressInformation.UpdateProgressInformation(0, 0, 0, string.Empty);
                        CalibrationProgressInformation.UpdateChannelsProgressInformation(0);
                    }

                    if (cmd.StatusCmd is not RoboticStatusCmd.CmdTerminatedSuccesfully)
                    {
                        Trace.TraceError("Execute Flat Field Calibration - " + cmd.ErrorMessage, cmd.ErrorCode, cmd.ErrorMessage);
                        UiThreadDispatcher.Dispatch(() =>
                        {
                            // Shown through the UI dispatcher because this code runs on a pool
                            // thread.
                            new CustomMessageBox("Error", cmd.ErrorMessage ?? "", nameof(ExecuteFlatFieldCalibration), MessageButtons.Ok, MessageType.Error).ShowDialog();
                        }, DispatcherPriority.Normal);
                        return;
                    }

                }
                finally
                {
                    SetProcessInProgress(false);
                }
            }).ContinueWith(t => { lock (_communicationService) { ExceptionListener.ManageException(t, nameof(ExecuteFlatFieldCalibration)); } }, TaskContinuationOptions.OnlyOnFaulted);
        }
        #endregion

        #region Capture

        /// <summary>
        /// Sends the current six camera settings before requesting the photo, so the capture uses
        /// them. ExecuteCaptureImageWithoutFlash passes -1 as the LED and 0 as the current.
        /// </summary>
        private void CaptureImageSequence(int selectedLed, int currentInLed)
        {
            Trace.TraceInformation("ServiceSoftware.ExecuteCaptureImageWithFlash - StartCaptureImageTriggered");
            
            var cameraParams = new CameraParametersPoco()
            {
                Exposure     = CurrentOpticalParameterSet.Exposure,
                Gain         = CurrentOpticalParameterSet.Gain,
                ExposureMax  = CurrentOpticalParameterSet.ExposureMax,
                ExposureMin  = CurrentOpticalParameterSet.ExposureMin,
                GainMax      = CurrentOpticalParameterSet.GainMax,
                GainMin      = CurrentOpticalParameterSet.GainMin
            };
            _communicationService.SendParameters(cameraParams);
            _communicationService.TakePhoto(currentInLed, selectedLed);
            Trace.TraceInformation("ServiceSoftware.ExecuteCaptureImageWithFlash - EndCaptureImageTriggered");
        }

        /// <summary>
        /// Throws if no LED is selected, before anything is sent.
        /// </summary>
        private void ExecuteCaptureImageWithFlash()
        {
            CheckSelectedLed();
            int currentInLed = CurrentOpticalParameterSet.SelectedLed.CurrentValue;
            int selectedLed = (int)CurrentOpticalParameterSet.SelectedLed.FlashLedID;
            CaptureImageSequence(selectedLed, currentInLed);
        }
        private void ExecuteCaptureImageWithoutFlash()
        {
            CaptureImageSequence(-1, 0);
        }
        #endregion

        #region OpticalParameterSet
        /// <summary>
        /// Any wrapper property change resends all six camera values, not only the one that
        /// changed.
        /// </summary>
        private void OnOpticalParameterSetPropertyChanged(object? sender, PropertyChangedEventArgs e) //refresh serverSide parameters with UI current value
        {
            var cameraParams = new CameraParametersPoco()
            {
                Exposure    = CurrentOpticalParameterSet.Exposure,
                Gain        = CurrentOpticalParameterSet.Gain,
                ExposureMax = CurrentOpticalParameterSet.ExposureMax,
                ExposureMin = CurrentOpticalParameterSet.ExposureMin,
                GainMax     = CurrentOpticalParameterSet.GainMax,
                GainMin     = CurrentOpticalParameterSet.GainMin
            };
            _communicationService.SendParameters(cameraParams);
        }
        #endregion OpticalParameterSet

        /// <summary>
        /// Public, and shared by all four capture and video commands.
        /// </summary>
        public bool CanExecuteCaptureImage()
        {
            return _isMainServiceActived && !_robotPropertyWrapper.ProcessInProgress;
        }

        #region Set Chip on Camera
        /// <summary>
        /// Passes the stored WA location and the selected indices, cast to RubyChamber and
        /// RubyTileImage, to the robot wrapper on a pool thread. Faults go to ExceptionListener.
        /// </summary>
        private void ExecuteMoveTileToCamera()
        {
            // Rejects any unset selection, for example right after the chip type changes and both
            // indices are -1.
            if (SelectedTileChamber < 0 || SelectedImageID < 0 || SelectedChipType < 0)
            {
                _informationBar.Enqueue("Select a chip, a tile, and an image");
                return;
            }

            Task.Run(() => 
            {
                _robotPropertyWrapper.MoveChipTileToCamera(_selectedLocationWA, (RubyChamber)SelectedTileChamber, (RubyTileImage)SelectedImageID); 
            })
            .ContinueWith(t => { lock (_communicationService) { ExceptionListener.ManageException(t, nameof(ExecuteMoveTileToCamera)); } }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Also blocked during absolute or relative robot moves, which most other commands do not
        /// check.
        /// </summary>
        private bool CanExecuteMoveTileToCamera()
        {
            return _isMainServiceActived && !_robotPropertyWrapper.ProcessInProgress && !_robotPropertyWrapper.AbsoluteMoveInProgress && !_robotPropertyWrapper.RelativeMoveInProgress;
        }
        #endregion
        #region MoveChipToWA
        private void ExecuteMoveChipToWA()
        {
            Task.Run(() => 
            {
                _robotPropertyWrapper.MoveChipBackToWA();
            })
            .ContinueWith(t => { lock (_communicationService) { ExceptionListener.ManageException(t, nameof(ExecuteMoveChipToWA)); } }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Requires a chip at a WA location, which GetRobotWrapperProperties signals by setting
        /// CanSelectChip to false.
        /// </summary>
        private bool CanExecuteMoveChipToWA()
        {
            return _isMainServiceActived && !CanSelectChip && !_robotPropertyWrapper.AbsoluteMoveInProgress && ! _robotPropertyWrapper.ProcessInProgress;
        }
        #endregion



        #region Led Axis

        /// <summary>
        /// Direction 1 is used for positive moves and 0 for negative. The step comes from
        /// SelectedIncrementValue, so "0.1" moves 0.1 mm.
        /// </summary>
        private void ExecutePositiveRelativeMoveLedAxis()
        {
            if (!Conversions.TryParseStrToFloat(_selectedIncrementValue, out IncrementValueToSend))
            {
                _informationBar.Enqueue($"Failed to convert '{_selectedIncrementValue}' value to float!");
                return;
            }
            RelativeMoveLedAxisInternal(IncrementValueToSend, 1);
        }

        private void ExecuteNegativeRelativeMoveLedAxis()
        {
            if (!Conversions.TryParseStrToFloat(_selectedIncrementValue, out IncrementValueToSend))
            {
                _informationBar.Enqueue($"Failed to convert '{_selectedIncrementValue}' value to float!");
                return;
            }
            RelativeMoveLedAxisInternal(IncrementValueToSend, 0);
        }

        /// <summary>
        /// Starts a nonblocking home search and lets ExecuteAxisCommand poll it on a pool thread.
        /// On success, "Axis initialized" is posted.
        /// </summary>
        private void ExecuteInitLedAxis()
        {
            Task.Run(() =>
            {
                ExecuteAxisCommand(RoboticAxisID.OpticalAxisLeds, () => _communicationService.AxisHomeSearch(RoboticAxisID.OpticalAxisLeds, CallingMode.Nonblocking), nameof(ExecuteInitLedAxis), "Axis initialized");
            })
            .ContinueWith(t => { lock (_communicationService) { ExceptionListener.ManageException(t, nameof(ExecuteInitLedAxis)); } }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Same pattern as the init command, but sends the axis to its home position.
        /// </summary>
        private void ExecuteGoHomeLedAxis()
        {
            Task.Run(() =>
            {
                ExecuteAxisCommand(RoboticAxisID.OpticalAxisLeds, () => _communicationService.AxisGoHomePosition(RoboticAxisID.OpticalAxisLeds, CallingMode.Nonblocking), nameof(ExecuteInitLedAxis), "Axis moved");
            })
            .ContinueWith(t => { lock (_communicationService) { ExceptionListener.ManageException(t, nameof(ExecuteGoHomeLedAxis)); } }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Pos is the step size and Direction the sign code. Both are captured by the lambda that
        /// runs on the pool thread.
        /// </summary>
        private void RelativeMoveLedAxisInternal(float Pos, byte Direction)
        {
            Task.Run(() => 
            {
                ExecuteAxisCommand(RoboticAxisID.OpticalAxisLeds, () => _communicationService.AxisRelativeMoveMm(RoboticAxisID.OpticalAxisLeds, Pos, Direction, CallingMode.Nonblocking), nameof(ExecuteInitLedAxis), "Axis moved");
            })
            .ContinueWith(t => { lock (_communicationService) { ExceptionListener.ManageException(t, nameof(RelativeMoveLedAxisInternal)); } }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Throws ManagedException when the axis position is not OK, before any parsing. An empty
        /// or unparsable target only posts a message. Valid targets move on a pool thread through
        /// ExecuteAxisCommand.
        /// </summary>
        private void ExecuteAbsMoveLedAxis()
        {
            if (!LedAxisInitState)
            {
                throw new CommonException.ManagedException(CommonException.Data.ErrorCodes.NotAuthorizedStatus, "Not authorized status");
            }

            if (string.IsNullOrEmpty(MoveLedAxisPosition) || !Conversions.TryParseStrToFloat(MoveLedAxisPosition, out var absPos))
            {
                _informationBar.Enqueue("Absolute position is incorrect");
                return;
            }

            Task.Run(() => 
            {
                ExecuteAxisCommand(RoboticAxisID.OpticalAxisLeds, () => _communicationService.AxisAbsoluteMoveMm(RoboticAxisID.OpticalAxisLeds, absPos, CallingMode.Nonblocking), nameof(ExecuteInitLedAxis), "Axis moved");
            })
            .ContinueWith(t => { lock (_communicationService) { ExceptionListener.ManageException(t, nameof(ExecuteAbsMoveLedAxis)); } }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Callback given to each position chart. It fills the target text shown in the view, then
        /// runs the absolute move with the same checks as the button.
        /// </summary>
        private void SetTargetPosAndMove(string strPos)
        {
            MoveLedAxisPosition = strPos;
            ExecuteAbsMoveLedAxis();
        }

        /// <summary>
        /// Runs synchronously on the calling thread and reports right after the request returns.
        /// </summary>
        private void ExecuteFreeWheelLedAxis()
        {
            _communicationService.AxisFreeWheel(RoboticAxisID.OpticalAxisLeds);
            _informationBar.Enqueue("Axis in FreeWheel");
        }

        private void ExecuteStopHoldLedAxis()
        {
            _communicationService.AxisSoftStopAndHold(RoboticAxisID.OpticalAxisLeds);
            _informationBar.Enqueue("Axis position held");
        }

        /// <summary>
        /// Shared poller for axis commands. It sets ProcessInProgress directly, without
        /// SetProcessInProgress, so no CanExecuteChanged is raised. It then runs the starter and
        /// polls CheckOpticalCmdStatus every 200 ms while the status is CmdInProgress. An error box
        /// appears unless the command ends successfully, and an empty infoExecOK suppresses the
        /// success message.
        /// </summary>
        private void ExecuteAxisCommand(RoboticAxisID axis, Func<RoboticCmdPoco?> axisCmd, string functionName, string infoExecOK)
        {
            _robotPropertyWrapper.ProcessInProgress = true;
            try
            {
                // The starter runs inside try, so the flag is reset even if it throws.
                var cmd = axisCmd();
                while (cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                {
                    Thread.Sleep(200);
                    cmd = _communicationService.CheckOpticalCmdStatus(cmd);
                }

                if (cmd.StatusCmd is not RoboticStatusCmd.CmdTerminatedSuccesfully)
                {
                    Trace.TraceError($"{functionName} Axis:{axis} - {cmd.ErrorMessage}");
                    UiThreadDispatcher.Dispatch(() =>
                    {
                        new CustomMessageBox("Error", cmd.ErrorMessage ?? "", nameof(ExecuteAxisCommand), MessageButtons.Ok, MessageType.Error).ShowDialog();
                    }, DispatcherPriority.Normal);
                    return;
                }

                if (infoExecOK != "")
                {
                    _informationBar.Enqueue(infoExecOK);
                }
            }
            finally { _robotPropertyWrapper.ProcessInProgress = false; }
        }

        private bool CanExecuteLedAxisMove()
        {
            return _isMainServiceActived && !_robotPropertyWrapper.ProcessInProgress;
        }

        /// <summary>
        /// On connect, loads the service's camera parameters and reads its instrument mode. On
        /// disconnect, the mode becomes Unknown. RefreshScreen then clears the process flag and
        /// updates the warm-up text.
        /// </summary>
        private void OnConnectionChanged(bool connected)
        {
            IsMainServiceActived = connected;
            if (connected)
            {
                LoadParameters(_communicationService.CameraParameters);
            }
            _instrumentMode = connected ? _communicationService.InstrumentMode : InstrumentMode.Unknown;
            RefreshScreen();
        }

        private void OnInstrumentModeChanged(InstrumentPoco? instrumentPoco)
        {
            // A null notification is ignored and keeps the previous mode.
            if(instrumentPoco == null) return;
            _instrumentMode = instrumentPoco.InstrumentMode;
        }

        private void OnMainServiceStatusChanged(ServiceControllerStatus status)
        {
            // Only Running counts as active. Any other status, such as Stopped or StartPending,
            // makes it inactive.
            IsMainServiceActived = status == ServiceControllerStatus.Running;
        }

        #endregion

        /// <summary>
        /// Checks the service's CameraParameters for null but loads the param argument.
        /// OnConnectionChanged passes that same property.
        /// </summary>
        private void LoadParameters(CameraParametersPoco? param)
        {
            if (_communicationService.CameraParameters != null)
            {
                CurrentOpticalParameterSet.LoadParameterSet(param);
            }
        }
        /// <summary>
        /// Converts the 16-bit frame to 8 bits once and builds both the raw and the
        /// contrast-stretched bitmaps from it. It then shows the one selected by
        /// AutoAdjustActivated.
        /// </summary>
        private void UpdateDisplayImage(byte[] img, int width, int height)
        {
            var data = TransformByteArrayToImageOn8bpp(img, width, height);
            RawImageReceived = GetRawImage(data, width, height).GetBitmapImageAndDispose();
            AutoAdjustedImageReceived = GetAutoAdjustedImage(data, width, height).GetBitmapImageAndDispose();
            RefreshImage();
        }

        /// <summary>
        /// Contrast stretch. It builds a 256-bin histogram and its running sum, finds the gray
        /// levels that cut off half a percent of pixels at each end, and maps that span onto 0 to
        /// 255 with an integer gain. When the span is zero it returns the raw image.
        /// </summary>
        private static System.Drawing.Bitmap GetAutoAdjustedImage(byte[] data, int width, int height)
        {
            using Mat raw = Mat.FromPixelData(height, width, MatType.CV_8UC1, data);
            using Mat outMat = new Mat();
            var histSize = new int[] { 256 };
            var range = new Rangef[] { new Rangef(0, 256) };
            Cv2.CalcHist(new Mat[] { raw }, new[] { 0 }, null, outMat, 1, histSize, range);
            Cv2.MinMaxLoc(outMat, out _, out double hmaxVal);

            float[] hist = new float[256];
            hist[0] = outMat.Get<float>(0);
            for (int i = 1; i < 256; i++)
            {
                // hist becomes cumulative: hist[i] counts the pixels with a value of at most i,
                // and hist[255] is the pixel total.
                hist[i] = hist[i - 1] + outMat.Get<float>(i);
            }

            float total = hist[255];

            // lowerBound ends as 0.5 % of the pixels, because the 1 % is split between both ends.
            // For a 1000 by 1000 image, total is 1,000,000 and lowerBound is 5,000.
            double lowerBound = 1;
            lowerBound = total * lowerBound / 100;
            lowerBound /= 2;

            int minGray = 0;
            // minGray stops at the first level whose cumulative count reaches lowerBound, or at
            // 255.
            while (hist[minGray] < lowerBound && minGray < 255)
            {
                minGray++;
            }

            int maxGray = 255;
            // maxGray steps down from 255 and stops at the highest level whose cumulative count is
            // still below total - lowerBound, or at 0.
            while (hist[maxGray] >= total - lowerBound && maxGray > 0)
            {
                maxGray--;
            }

            int normRange = maxGray - minGray;
            if (normRange == 0)
                return GetRawImage(data, width, height);

            // Integer division: a span of 100 gives gain 2 (255/100), and any span from 128 up
            // gives gain 1. offset shifts minGray to 0. With minGray 40 and maxGray 140, gain is
            // 2, offset is -80, and level 140 maps to 200.
            int gain = 255 / normRange;
            int offset = -minGray * gain;
            using Mat res = new Mat();
            // ConvertScaleAbs takes the absolute value of value * gain + offset and saturates it
            // to 0 to 255. With gain 2 and offset -80, level 200 gives 320, saturated to 255.
            Cv2.ConvertScaleAbs(raw, res, gain, offset);

            // The stretched pixels are copied out and wrapped as an 8 bpp bitmap of the same size.
            res.GetArray(out byte[] stretch0Data);
            return stretch0Data.CreateBitmap8bpp(width, height);
        }

        /// <summary>
        /// Wraps data that is already 8-bit, without any conversion.
        /// </summary>
        public static System.Drawing.Bitmap GetRawImage(byte[] data, int width, int height) => data.CreateBitmap8bpp(width, height);
        /// <summary>
        /// Used for flat-field and pixel-ratio images, which arrive as 16-bit samples like camera
        /// frames.
        /// </summary>
        private static System.Drawing.Bitmap GetRawBitmapImageFromByteArray(byte[] data, int width, int height)
        {
            var convertedImg = TransformByteArrayToImageOn8bpp(data, width, height);
            return convertedImg.CreateBitmap8bpp(width, height);
        }
        /// <summary>
        /// Treats the bytes as width*height 16-bit samples in the machine's byte order and keeps
        /// the high byte of each. Sample 0x1234 becomes 0x12 and 4095 becomes 15. BlockCopy copies
        /// data.Length bytes, so the input may hold at most 2*width*height bytes; any missing
        /// samples stay 0.
        /// </summary>
        private static byte[] TransformByteArrayToImageOn8bpp(byte[] data, int width, int height)
        {
            var ushortData = new ushort[width * height];
            Buffer.BlockCopy(data, 0, ushortData, 0, data.Length);

            int size = ushortData.Length;
            var image8bpp = new byte[size];

            for (int i = 0; i < size; i++)
            {
                image8bpp[i] = (byte)(ushortData[i] >> 8);
            }

            return image8bpp;
        }
        /// <summary>
        /// Reads position, position-OK and free-wheel state in that order. An exception stops the
        /// remaining reads and is reported through ExceptionListener here, so OnTick's own catch
        /// does not see it.
        /// </summary>
        private void UpdateLedAxisInfos()
        {
            try
            {
                LedAxisCurrentPositionMm = _communicationService.AxisGetPositionMm(RoboticAxisID.OpticalAxisLeds);

                LedAxisInitState = _communicationService.AxisIsPositionOK(RoboticAxisID.OpticalAxisLeds);

                LedAxisFreeWheelState = _communicationService.AxisIsFreeWheel(RoboticAxisID.OpticalAxisLeds);
            }
            catch (Exception ex)
            {
                ExceptionListener.ManageException(ex, nameof(UpdateLedAxisInfos));
            }
        }
        /// <summary>
        /// Runs on every connection change and clears any leftover process flag.
        /// </summary>
        private void RefreshScreen()
        {
            SetProcessInProgress(false);
            UpdateWarmupText();
        }
        /// <summary>
        /// Callback from an LED element. LedsList is indexed with (int)ledID - 1, so the list order
        /// must follow the ids. The current is sent as an int, and any exception, including a bad
        /// index, is shown on the information bar.
        /// </summary>
        private void ExecuteSaveLEDCurrent(FlashLedsID ledID)
        {
            try
            {
                int index = (int)ledID - 1;
                if (!string.IsNullOrEmpty(CurrentOpticalParameterSet.LedsList[index].CurrentValue.ToString()))
                {
                    _communicationService.SaveLEDCurrentInParameters(ledID, System.Convert.ToInt32(CurrentOpticalParameterSet.LedsList[index].CurrentValue));
                    _informationBar.Enqueue("Current saved!");
                }
            }
            catch (Exception ex)
            {
                _informationBar.Enqueue(ex.Message);
            }
        }
        /// <summary>
        /// Asks the service to store the axis's present position for this LED, then has the
        /// parameter wrapper update that LED's position. Exceptions are shown on the information
        /// bar.
        /// </summary>
        private void ExecuteSaveLEDPosition(FlashLedsID ledID)
        {
            try
            {
                var index = (int)ledID - 1;
                if (!string.IsNullOrEmpty(CurrentOpticalParameterSet.LedsList[index].CurrentValue.ToString()))
                {
                    _communicationService.SaveCurrentLedAxisPositionInParameters(ledID);
                    CurrentOpticalParameterSet.UpdateSelectedLedPosition(ledID);
                    _informationBar.Enqueue("Position saved!");
                }
            }
            catch (Exception ex)
            {
                _informationBar.Enqueue(ex.Message);
            }
        }
        /// <summary>
        /// The one place that both changes ProcessInProgress and re-evaluates OpticalModuleEnabled
        /// and the dependent commands. The long operations call it from pool threads, and
        /// connection changes and ViewIsDisplayed call it with false.
        /// </summary>
        private void SetProcessInProgress(bool value)
        {
            _robotPropertyWrapper.ProcessInProgress = value;
            Notify(nameof(OpticalModuleEnabled));
            CaptureImage.RaiseCanExecuteChanged();
            CaptureImageTriggered.RaiseCanExecuteChanged();
            StreamVideo.RaiseCanExecuteChanged();
            StopVideo.RaiseCanExecuteChanged();
            MoveTileToCamera.RaiseCanExecuteChanged();
            MoveChipToWA.RaiseCanExecuteChanged();
            LedAxisRelativeMoveNegative.RaiseCanExecuteChanged();
            LedAxisRelativeMovePositive.RaiseCanExecuteChanged();

            FlatFieldCalibration.RaiseCanExecuteChanged();

            StartAutoAdjustLedPositions.RaiseCanExecuteChanged();
            StartAutoAdjustLedCurrents.RaiseCanExecuteChanged();

            MeasurePixelRatio.RaiseCanExecuteChanged();
            SaveRatioPixel.RaiseCanExecuteChanged();
        }


        private bool CanExecuteStartAutoAdjustLedPositions() => _isMainServiceActived && !_robotPropertyWrapper.ProcessInProgress;
        private bool CanExecuteStopAutoAdjustLed() => _isMainServiceActived;



        /// <summary>
        /// Set once in the constructor and read by the chart bindings.
        /// </summary>
        public Func<double, string> ChartValFormatter { get; set; }

        /// <summary>
        /// After an all-LED run (-1), the power meter is zeroed. After a one-LED run, it shows the
        /// service's final value rounded to three decimals, or 0 when the service returns none.
        /// </summary>
        private void AutoAdjustLedPositionsTerminated(FlashLedsID ledId)
        {
            if (ledId == (FlashLedsID)(-1))
            {
                PowerMeterViewModel.PowerMeterValue = 0;
                return;
            }

            var finalPower = _communicationService.GetAutoAdjustedLedPosition(ledId);
            PowerMeterViewModel.PowerMeterValue = finalPower == null ? 0 : Math.Round(finalPower.Value, 3);
        }

        /// <summary>
        /// With no id, each LED's chart is cleared by recursion over all LEDs. Clearing
        /// empties every series and resets the result, power text and status colour.
        /// </summary>
        private void ClearLedMeasuresChartSeries(ObservableCollection<LedMeasuresChart> ledMeasuresChartList, FlashLedsID? ledID = null)
        {
            if (ledID == null)
            {
                foreach (var led in _leds)
                {
                    ClearLedMeasuresChartSeries(ledMeasuresChartList, led);
                }
                return;
            }
            // The chart for LED id n sits at index n - 1, so ids 1, 2 and 3 map to charts 0, 1 and
            // 2.
            for (int i = 0; i < ledMeasuresChartList[(int)ledID - 1].LedMeasuresSeries.Count; i++)
            {
                ledMeasuresChartList[(int)ledID - 1].LedMeasuresSeries[i].Values.Clear();
            }
            ledMeasuresChartList[(int)ledID - 1].Result = "";
            ledMeasuresChartList[(int)ledID - 1].PowerMeasure = "";
            ledMeasuresChartList[(int)ledID - 1].ColorStatus = Colors.Gray;
        }
        private void ClearLedPositionsChart(FlashLedsID? ledID = null)
        {
            ClearLedMeasuresChartSeries(LedPositionsChartsList, ledID);
        }
        private void ClearLedCurrentsChart(FlashLedsID? ledID = null)
        {
            ClearLedMeasuresChartSeries(LedCurrentsChartsList, ledID);
        }
        /// <summary>
        /// Only requests the stop. The polling task notices _stopAskByUser once the command reaches
        /// a terminal status.
        /// </summary>
        private void ExecuteStopAutoAdjustLedPositions()
        {
            _stopAskByUser = true;
            _communicationService.StopAutoAdjustLedPositionSequence();
        }

        /// <summary>
        /// Unlike flat field, the start request is sent on the calling thread, and only polling
        /// moves to a pool thread. A synchronous failure before the task exists clears the process
        /// flag and is reported. Task exceptions go through the faulted continuation.
        /// </summary>
        private void ExecuteStartAutoAdjustLedPositions()
        {
            // check selected led, an exception is thrown if no LED is selected
            if (_autoAdjustLedPositionsOneLed)
            {
                CheckSelectedLed();
            }

            try
            {
                _stopAskByUser = false;
                // -1 cast to FlashLedsID requests every LED. AutoAdjustLedPositionsTerminated
                // tests for the same value.
                FlashLedsID selectedLed = (FlashLedsID)(_autoAdjustLedPositionsOneLed ? (int)CurrentOpticalParameterSet.SelectedLed.FlashLedID : -1);
                SetProcessInProgress(true);

                if (_autoAdjustLedPositionsOneLed)
                {
                    ClearLedPositionsChart(selectedLed);
                }
                else
                {
                    ClearLedPositionsChart();
                }

                // The channel total is 1 in one-LED mode and the number of LEDs (every
                // FlashLedsID value but NA) otherwise.
                AutoAdjustLedPositionsProgressInformation.UpdateProgressInformation(0, 0, _autoAdjustLedPositionsOneLed ? 1 : _leds.Length, string.Empty);
                AutoAdjustLedPositionsProgressInformation.UpdateChannelsProgressInformation(0);
                var cmd = _communicationService.StartAutoAdjustLedPositions(selectedLed);
                Task.Run(() =>
                {
                    try
                    {
                        do
                        {
                            // Each status check comes after a 500 ms wait. The loop ends only on
                            // the two terminal statuses, so any other status keeps it polling.
                            Task.Delay(500).Wait();
                            cmd = _communicationService.CheckOpticalCmdStatus(cmd);
                        } while (cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully && cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedWithError);

                        // A user stop resets progress and skips reading the final power. The
                        // finally block still clears the process flag.
                        if (_stopAskByUser)
                        {
                            AutoAdjustLedPositionsProgressInformation.UpdateProgressInformation(0, 0, _autoAdjustLedPositionsOneLed ? 1 : _leds.Length, string.Empty);
                            AutoAdjustLedPositionsProgressInformation.UpdateChannelsProgressInformation(0);
                            return;
                        }
                        AutoAdjustLedPositionsTerminated(selectedLed);
                    }
                    finally
                    {
                        SetProcessInProgress(false);
                    }
                })
                .ContinueWith(t => { lock (_communicationService) { ExceptionListener.ManageException(t, nameof(ExecuteStartAutoAdjustLedPositions)); } }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                SetProcessInProgress(false);
                ExceptionListener.ManageException(ex, nameof(ExecuteStartAutoAdjustLedPositions));
            }
        }

        /// <summary>
        /// Step 0 only updates progress. Each later step adds a (position mm, power mW) point to
        /// that LED's chart. The power meter shows each step's power. In one-LED mode the channel
        /// counter is set to Led1_Blue's value, otherwise to the LED id.
        /// </summary>
        private void OnNewValueAutoAdjustLedPositions(AutoAdjustLedPositionPoco obj)
        {
            if (obj.CurrentStep > 0)
            {
                LedPositionsChartsList[(int)obj.LedId - 1].LedMeasuresSeries[LedMeasuresChart.PowerSerieID].Values
                    .Add(new ObservablePoint(obj.PositionMm, obj.PowerMw));
            }

            AutoAdjustLedPositionsProgressInformation.UpdateProgressInformation(obj.CurrentStep, obj.StepCount, _autoAdjustLedPositionsOneLed ? 1 : _leds.Length, string.Empty);
            AutoAdjustLedPositionsProgressInformation.UpdateChannelsProgressInformation(_autoAdjustLedPositionsOneLed ? (int)FlashLedsID.Led1_Blue : (int)obj.LedId);

            PowerMeterViewModel.PowerMeterValue = obj.PowerMw;
        }


        private bool CanExecuteStartAutoAdjustLedCurrents()
        {
            return _isMainServiceActived && !_robotPropertyWrapper.ProcessInProgress;
        }

        /// <summary>
        /// Copies each listed LED's current from the service's feature table, keyed by FlashLedID.
        /// Every LED in the wrapper's list needs an entry in LedsIdFeatures.
        /// </summary>
        private void RefreshCurrentsLeds()
        {
            var ledsFeatures = _communicationService.GetLedsFeatures();
            foreach (var led in CurrentOpticalParameterSet.LedsList)
            {
                led.CurrentValue = ledsFeatures.LedsIdFeatures[led.FlashLedID].Current;
            }
        }
        /// <summary>
        /// Refreshes the current of every LED in the list, whether one LED or all were adjusted.
        /// </summary>
        private void AutoAdjustLedCurrentsTerminated(FlashLedsID ledId)
        {
            RefreshCurrentsLeds();
        }
        private void ExecuteStopAutoAdjustLedCurrents()
        {
            _stopAskByUser = true;
            _communicationService.StopAutoAdjustLedCurrentSequence();
        }
        /// <summary>
        /// Follows the same flow as the position sequence: clear charts, reset progress with 1 or
        /// _leds.Length channels, start on the calling thread, and poll every 500 ms in a task. On
        /// a normal end, the LED currents are reloaded from the service.
        /// </summary>
        private void ExecuteStartAutoAdjustLedCurrents()
        {
            // check selected led, an exception is thrown if no LED is selected
            if (_autoAdjustLedCurrentsOneLed)
            {
                CheckSelectedLed();
            }
            try
            {
                FlashLedsID selectedLed = (FlashLedsID)(_autoAdjustLedCurrentsOneLed ? (int)CurrentOpticalParameterSet.SelectedLed.FlashLedID : -1);
                SetProcessInProgress(true);
                _stopAskByUser = false;

                if (_autoAdjustLedCurrentsOneLed)
                {
                    ClearLedCurrentsChart(selectedLed);
                }
                else
                {
                    ClearLedCurrentsChart();
                }

                AutoAdjustLedCurrentsProgressInformation.UpdateProgressInformation(0, 0, _autoAdjustLedCurrentsOneLed ? 1 : _leds.Length, string.Empty);
                AutoAdjustLedCurrentsProgressInformation.UpdateChannelsProgressInformation(0);
                var cmd = _communicationService.StartAutoAdjustLedCurrents(selectedLed);
                Task.Run(() =>
                {
                    try
                    {
                        do
                        {
                            Task.Delay(500).Wait();
                            cmd = _communicationService.CheckOpticalCmdStatus(cmd);
                        } while (cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully && cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedWithError);

                        if (_stopAskByUser)
                        {
                            AutoAdjustLedCurrentsProgressInformation.UpdateProgressInformation(0, 0, _autoAdjustLedCurrentsOneLed ? 1 : _leds.Length, string.Empty);
                            AutoAdjustLedCurrentsProgressInformation.UpdateChannelsProgressInformation(0);
                            return;
                        }
                        AutoAdjustLedCurrentsTerminated(selectedLed);
                    }
                    finally
                    {
                        SetProcessInProgress(false);
                    }
                    
                })
                .ContinueWith(t => { lock (_communicationService) { ExceptionListener.ManageException(t, nameof(ExecuteStartAutoAdjustLedCurrents)); } }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                SetProcessInProgress(false);
                ExceptionListener.ManageException(ex, nameof(ExecuteStartAutoAdjustLedCurrents));
            }
        }

        /// <summary>
        /// Uses the currents one-LED option to pick the selected LED or all LEDs. All targeted
        /// texts are cleared first, then each LED's power is read from the service in turn and
        /// written from the pool thread.
        /// </summary>
        private void ExecutePowerMeasureRefresh()
        {
            // check selected led, an exception is thrown if no LED is selected
            if (_autoAdjustLedCurrentsOneLed)
            {
                CheckSelectedLed();
            }

            FlashLedsID selectedLed = (FlashLedsID)(_autoAdjustLedCurrentsOneLed ? (int)CurrentOpticalParameterSet.SelectedLed.FlashLedID : -1);

            Task.Run(() =>
            {
                try
                {
                    SetProcessInProgress(true);
                    if (selectedLed == (FlashLedsID)(-1))
                    {
                        foreach (var led in _leds)
                        {
                            LedCurrentsChartsList[(int)led - 1].PowerMeasure = "";
                        }
                    }
                    else
                    {
                        LedCurrentsChartsList[(int)selectedLed - 1].PowerMeasure = "";
                    }

                    if (selectedLed == (FlashLedsID)(-1))
                    {
                        foreach (var led in _leds)
                        {
                            // ToString("0.0") uses the current culture, while
                            // OnNewValueAutoAdjustLedCurrents formats with InvariantCulture. So
                            // 12.34 shows here as 12.3 or 12,3.
                            LedCurrentsChartsList[(int)led - 1].PowerMeasure = _communicationService.GetLedPowerMeasure(led).ToString("0.0");
                        }
                    }
                    else
                    {
                        LedCurrentsChartsList[(int)selectedLed - 1].PowerMeasure = _communicationService.GetLedPowerMeasure(selectedLed).ToString("0.0");
                    }
                }
                finally
                {
                    SetProcessInProgress(false);
                }
            })
            .ContinueWith(t => { lock (_communicationService) { ExceptionListener.ManageException(t, nameof(ExecutePowerMeasureRefresh)); } }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// For each step after 0, appends the measured power and the set point to the LED's two
        /// series. The first value of each series is added twice, so one step already gives each
        /// series two points. Result shows the current in mA truncated to an int, so 152.9 gives
        /// "152".
        /// </summary>
        private void OnNewValueAutoAdjustLedCurrents(AutoAdjustLedCurrentPoco obj)
        {
            if (obj.CurrentStep != 0)
            {
                if (LedCurrentsChartsList[(int)obj.LedId - 1].LedMeasuresSeries[LedMeasuresChart.PowerSerieID].Values.Count == 0)
                {
                    LedCurrentsChartsList[(int)obj.LedId - 1].LedMeasuresSeries[LedMeasuresChart.PowerSerieID].Values
                    .Add(obj.PowerMw);
                }
                LedCurrentsChartsList[(int)obj.LedId - 1].LedMeasuresSeries[LedMeasuresChart.PowerSerieID].Values
                    .Add(obj.PowerMw);

                if (LedCurrentsChartsList[(int)obj.LedId - 1].LedMeasuresSeries[LedCurrentsChart.TargetPowerID].Values.Count == 0)
                {
                    LedCurrentsChartsList[(int)obj.LedId - 1].LedMeasuresSeries[LedCurrentsChart.TargetPowerID].Values
                    .Add(obj.SetupPoint);
                }
                LedCurrentsChartsList[(int)obj.LedId - 1].LedMeasuresSeries[LedCurrentsChart.TargetPowerID].Values
                    .Add(obj.SetupPoint);

                LedCurrentsChartsList[(int)obj.LedId - 1].Result = ((int)obj.CurrentMa).ToString();
                LedCurrentsChartsList[(int)obj.LedId - 1].PowerMeasure = obj.PowerMw.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
                // Orange while CurrentFound is null, green when it is true, red when it is false.
                if (obj.CurrentFound == null)
                {
                    LedCurrentsChartsList[(int)obj.LedId - 1].ColorStatus = Colors.Orange;
                }
                else if (obj.CurrentFound.Value)
                {
                    LedCurrentsChartsList[(int)obj.LedId - 1].ColorStatus = Colors.Green;
                }
                else
                {
                    LedCurrentsChartsList[(int)obj.LedId - 1].ColorStatus = Colors.Red;
                }
            }


            AutoAdjustLedCurrentsProgressInformation.UpdateProgressInformation(obj.CurrentStep, obj.StepCount, _autoAdjustLedCurrentsOneLed ? 1 : _leds.Length, string.Empty);
            // Unlike the positions handler, the channel counter uses the LED id even in one-LED
            // mode.
            AutoAdjustLedCurrentsProgressInformation.UpdateChannelsProgressInformation((int)obj.LedId);
        }


        private bool CanExecuteMeasurePixelRatio()
        {
            return _isMainServiceActived && !_robotPropertyWrapper.ProcessInProgress;
        }

        /// <summary>
        /// Runs on a pool thread: it launches the measurement, polls every 200 ms with
        /// CheckRobotCmdStatus, then fetches the result. Nothing is stored here;
        /// ExecuteSaveRatioPixel saves MeasuredPixelSize separately.
        /// </summary>
        private void ExecuteMeasurePixelRatio()
        {
            CommunicationPocos.RoboticCmdPoco? cmd = null;
            Task.Run(() =>
            {
                try
                {
                    SetProcessInProgress(true);

                    // 1 - Start Measure Ratio sequence
                    cmd = _communicationService.LaunchRatioMeasurement();
                    if (cmd == null) return;
                    while (cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                    {
                        Thread.Sleep(200);
                        cmd = _communicationService.CheckRobotCmdStatus(cmd);
                    }

                    if (cmd.StatusCmd is not RoboticStatusCmd.CmdTerminatedSuccesfully)
                    {
                        Trace.TraceError("Launch Ratio Measurement - " + cmd.ErrorMessage, cmd.ErrorCode, cmd.ErrorMessage);
                        UiThreadDispatcher.Dispatch(() =>
                        {
                            new CustomMessageBox("Error", cmd.ErrorMessage ?? "", nameof(ExecuteMeasurePixelRatio), MessageButtons.Ok, MessageType.Error).ShowDialog();
                        }, DispatcherPriority.Normal);
                        return;
                    }
                    
                    // 2 - Results got from server
                    var poco = _communicationService.GetCalculatedRatioInfo();
                    // The ratio, the converted 16-bit image and the acceptance flag are set
                    // together on the UI thread.
                    UiThreadDispatcher.Dispatch(() =>
                    {
                        MeasuredPixelSize = poco.Ratio;
                        ImagePixelRatio = GetRawBitmapImageFromByteArray(poco.CapturedImage.Image, poco.CapturedImage.Width, poco.CapturedImage.Height).GetBitmapImageAndDispose();
                        PixelSizeAccepted = poco.IsRatioAccepted;
                    }, DispatcherPriority.Normal);
                }
                finally
                {
                    SetProcessInProgress(false);
                }
            })
            .ContinueWith(t => { lock (_communicationService) { ExceptionListener.ManageException(t, nameof(ExecuteMeasurePixelRatio)); } }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Throws a plain Exception carrying a user-facing message. Callers run it before any
        /// request or state change, so a missing LED aborts the command before anything is sent.
        /// </summary>
        private void CheckSelectedLed()
        {
            if (CurrentOpticalParameterSet.SelectedLed == null)
                throw new Exception("Please select a LED");
        }

        private bool CanExecuteSaveRatioPixel() => _isMainServiceActived && !_robotPropertyWrapper.ProcessInProgress;

        /// <summary>
        /// Saves the measured value, then re-reads the stored ratio, so CurrentPixelSize shows what
        /// the service now holds.
        /// </summary>
        private void ExecuteSaveRatioPixel()
        {
            _communicationService.SaveRatioImage(_measuredPixelSize);
            CurrentPixelSize = _communicationService.GetRatioImageParameter().Ratio;
        }

        /// <summary>
        /// Takes a file path from the caller. Success goes to the information bar and failures go
        /// through ExceptionListener.
        /// </summary>
        internal void ExportParameters(string fullName)
        {
            try
            {
                _communicationService.ExportOpticalParameters(fullName);
                _informationBar.Enqueue("Export of optical parameters succeed!");
            }
            catch (Exception ex)
            {
                ExceptionListener.ManageException(ex, nameof(ExportParameters));
            }
        }

        /// <summary>
        /// After the import, the LED list is reloaded so the page shows the imported values.
        /// </summary>
        internal void ImportParameters(string fullName)
        {
            try
            {
                _communicationService.ImportOpticalParameters(fullName);
                CurrentOpticalParameterSet.UpdateLedsList();
                _informationBar.Enqueue("Import optical parameters succeed!");
            }
            catch (Exception ex)
            {
                ExceptionListener.ManageException(ex, nameof(ImportParameters));
            }
        }

        /// <summary>
        /// With the service active, exactly one of the two regulation commands is enabled,
        /// according to the last reading taken by OnTick.
        /// </summary>
        private bool CanExecuteActivateLedsTemperatureRegulation() => _isMainServiceActived && !_ledTemperatureRegulationActive;

        private void ExecuteActivateLedsTemperatureRegulation()
        {
            _communicationService.SetLedsTemperatureRegulation(true);
        }

        private bool CanExecuteDeactivateLedsTemperatureRegulation() => _isMainServiceActived && _ledTemperatureRegulationActive;

        private void ExecuteDeactivateLedsTemperatureRegulation()
        {
            _communicationService.SetLedsTemperatureRegulation(false);
        }

        /// <summary>
        /// Each call adds another handler, so calling it twice would run OnTick twice per tick. It
        /// pairs with UnsubscribeToGlobalTimer.
        /// </summary>
        internal void SubscribeToGlobalTimer()
        {
            _communicationService.GlobalTimer.Tick += OnTick;
        }

        internal void UnsubscribeToGlobalTimer()
        {
            _communicationService.GlobalTimer.Tick -= OnTick;
        }

        /// <summary>
        /// Clears the process flag and refreshes every dependent command state when the view is
        /// shown.
        /// </summary>
        internal void ViewIsDisplayed()
        {
            SetProcessInProgress(false);
        }
    }
}
