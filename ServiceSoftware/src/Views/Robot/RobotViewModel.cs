using CommonData;
using CommonData.Managers.EnvironmentHelpers;

using CommonDataEnumTypes;

using CommonException;

using CommunicationInterfaces;

using CommunicationPocos;

using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;
using GalvoTro.WPF.Core.UiWorkerThread;

using LiveCharts;
using LiveCharts.Wpf;

using ServiceSoftware.Helpers;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Resources.Helpers;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Utility;

using CommonException.Data;
using static CommonException.ManagedException;

using Color = System.Windows.Media.Color;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace ServiceSoftware.Views.Robot
{
    /// <summary>
    /// Each property setter calls Notify with a string name, so that string must match the property
    /// name for a binding to refresh; setters that skip Notify change the value without raising
    /// that notification.
    /// </summary>
    internal class RobotViewModel : NotifierBase, IDisposable
    {
        /// <summary>
        /// Carries every robot, lid, camera and focus request, and also serves as the lock object
        /// in every fault continuation, so ManageException calls from parallel workers run one at a
        /// time.
        /// </summary>
        private readonly ICommunicationService _communicationService;
        /// <summary>
        /// Receives short status texts; many command paths catch their own validation exceptions
        /// and post the message here instead of letting them escape.
        /// </summary>
        private readonly IInformationBar _informationBar;
        public IMenuAdapterHolder MenuAdapterHolder { get; }

        /// <summary>
        /// Positions inside every three-element axis array and collection in this class (target
        /// positions, formatted positions, increments, current positions, init and free-wheel
        /// flags); AxisIndex maps the "X", "Y" and "Z" command parameters onto them.
        /// </summary>
        private const int XIndex = 0;
        private const int YIndex = 1;
        private const int ZIndex = 2;
        /// <summary>
        /// Indices into LidsLocations; they match the order in which GetRobotLocations adds the
        /// four lid entries, so changing either side alone makes lid selection pick the wrong
        /// entry.
        /// </summary>
        private const int LidLocTC1Closed = 0;
        private const int LidLocTC1Open = 1;
        private const int LidLocTC2Closed = 2;
        private const int LidLocTC2Open = 3;

        /// <summary>
        /// These brushes are read from the application resources when the instance is constructed,
        /// so the two resource keys must exist by then; the selected pair highlights the chosen
        /// location or tile, the other pair restores it.
        /// </summary>
        private System.Windows.Media.SolidColorBrush SelectedItemColor = (System.Windows.Media.SolidColorBrush)Application.Current.Resources["PrimaryHueLightBrush"];
        private System.Windows.Media.SolidColorBrush NotSelectedItemColor = (System.Windows.Media.SolidColorBrush)Application.Current.Resources["PrimaryHueDarkBrush"];
        private System.Windows.Media.SolidColorBrush SelectedItemTextColor = System.Windows.Media.Brushes.Yellow;
        private System.Windows.Media.SolidColorBrush NotSelectedItemTextColor = System.Windows.Media.Brushes.White;

        /// <summary>
        /// Filled by GetRobotLocations: TCLocations holds the three TC1 entries at indices 0 to 2
        /// followed by the three TC2 entries at 3 to 5, WALocations the three working tray entries;
        /// parameters such as "T4" or "W1" index them by their digit.
        /// </summary>
        public ObservableCollection<RobotLocationSs> TCLocations { get; set; }
        public ObservableCollection<RobotLocationSs> WALocations { get; set; }
        public ObservableCollection<RobotLocationSs> LidsLocations { get; set; }
        public ObservableCollection<RobotLocationSs> XYSettingsTileLocations { get; set; }
        /// <summary>
        /// One ChipChamberDesc per RubyChamber value, built in the constructor in enum order;
        /// GetRobotWrapperProperties finds a chamber's index by name and colours its tile images.
        /// </summary>
        private ObservableCollection<ChipChamberDesc> _chipChambersList;
        public ObservableCollection<ChipChamberDesc> ChipChambersList
        {
            get
            {
                return _chipChambersList;
            }

            set
            {
                // A null assignment is ignored and raises no notification, so the list can be
                // replaced but never cleared through this setter.
                if (value != null)
                {
                    _chipChambersList = value;
                    Notify("ChipChambersList");
                }
            }
        }

        /// <summary>
        /// Shown when no working-area location is recorded for the chip; hidden while a chip is out
        /// on the working area or after OpenGridSelectChipTile succeeds.
        /// </summary>
        private System.Windows.Visibility _selectTransferGridVisibility;
        public Visibility SelectTransferGridVisibility { get => _selectTransferGridVisibility;
            set 
            {
                _selectTransferGridVisibility = value;
                Notify("SelectTransferGridVisibility");
            }
        }

        /// <summary>
        /// Both maps are filled in the constructor with the keys "X", "Y" and "Z"; the per-axis
        /// commands look up their string parameter here, and any other key throws
        /// KeyNotFoundException from the Dictionary indexer.
        /// </summary>
        public Dictionary<string, int> AxisIndex = new Dictionary<string, int>();
        public Dictionary<string, RoboticAxisID> AxisID = new Dictionary<string, RoboticAxisID>();

        private int _selectedAdjustTabIndex;
        public int SelectedAdjustTabIndex
        {
            get
            {
                return _selectedAdjustTabIndex;
            }
            set
            {
                // Re-setting the same index returns early, so ForceBlueChannelIfNeeded runs only
                // on a real tab change; the setter raises no notification of its own.
                if (_selectedAdjustTabIndex == value)
                {
                    return;
                }
                _selectedAdjustTabIndex = value;
                ForceBlueChannelIfNeeded();
            }
        }

        /// <summary>
        /// True while the main service is connected or running; nearly every CanExecute predicate
        /// requires it, and OnTick skips polling while it is false. Setting it does not re-query
        /// the commands; RefreshScreen does that after a connection.
        /// </summary>
        private bool _isMainServiceActived;
        public bool IsMainServiceActived
        {
            get
            {
                return _isMainServiceActived;
            }
            set
            {
                if (_isMainServiceActived == value)
                {
                    return;
                }
                _isMainServiceActived = value;
                Notify("IsMainServiceActived");
            }
        }

        /// <summary>
        /// True for the whole of PinchMove, which disables both pinch commands until its finally
        /// block clears the flag and re-queries them.
        /// </summary>
        private bool _movePinchCdeInProgress;
        private PinchStatus _sensorStatus;

        /// <summary>
        /// Latest gripper state from the service, refreshed by GetSensorStates on each tick and by
        /// RefreshScreen; PinchOpenSensorColor is derived from it.
        /// </summary>
        public PinchStatus SensorStatus
        {
            get
            {
                return _sensorStatus;
            }
            set
            {
                if (_sensorStatus == value)
                {
                    return;
                }
                _sensorStatus = value;
                Notify("SensorStatus");
            }
        }

        /// <summary>
        /// Indices of the selected thermocycler and working-area entries, null until a selection is
        /// made; transfers refuse to start while either is null. _idxSelectedTile indexes
        /// ChipChambersList and _idxSelectedTileImage the tile background array of that chamber.
        /// </summary>
        private int? _idxSelectedTermocyclerChip;
        private int? _idxSelectedWorkingAreaChip;
        private int? _idxSelectedTile;
        private int _idxSelectedTileImage;
        /// <summary>
        /// Direction of the last transfer started; combined with AbsoluteMoveInProgress it tells
        /// the view which transfer button is busy.
        /// </summary>
        private bool _directionTCtoWT;
        /// <summary>
        /// The chip and lid entries last chosen for adjustment; GoTo commands pick one of them by
        /// the 'C' or 'L' parameter, and saves write the robot's current position into them.
        /// </summary>
        private RobotLocationSs _selectedChipLocationToAdjust;
        private RobotLocationSs _selectedLidLocationToAdjust;
        /// <summary>
        /// Thermocycler reported disabled by the service on each connection, null when both are
        /// usable; selection, lid, transfer and save paths return early or report false for
        /// locations on the disabled one.
        /// </summary>
        private ThermoID? _disabledThermo;

        private string _displayedSelectedLed;
        public string DisplayedSelectedLed { get => _displayedSelectedLed; 
            set 
            {
                _displayedSelectedLed = value;
                Notify("DisplayedSelectedLed");
            }
        }

        /// <summary>
        /// The home-sensor colours are Green when the sensor reads true and Gray otherwise, set on
        /// every tick by GetSensorStates; an unchanged colour returns before Notify, so a steady
        /// sensor raises no traffic.
        /// </summary>
        private Color _xHomeSensorColor;
        public Color XHomeSensorColor
        {
            get
            {
                return _xHomeSensorColor;
            }
            set
            {
                if (_xHomeSensorColor == value)
                {
                    return;
                }
                _xHomeSensorColor = value;
                Notify("XHomeSensorColor");
            }
        }
        private Color _yHomeSensorColor;
        public Color YHomeSensorColor
        {
            get
            {
                return _yHomeSensorColor;
            }
            set
            {
                if (_yHomeSensorColor == value)
                {
                    return;
                }
                _yHomeSensorColor = value;
                Notify("YHomeSensorColor");
            }
        }
        private Color _zHomeSensorColor;
        public Color ZHomeSensorColor
        {
            get
            {
                return _zHomeSensorColor;
            }
            set
            {
                if (_zHomeSensorColor == value)
                {
                    return;
                }
                _zHomeSensorColor = value;
                Notify("ZHomeSensorColor");
            }
        }
        private Color _pinchOpenSensorColor;
        public Color PinchOpenSensorColor
        {
            get
            {
                return _pinchOpenSensorColor;
            }
            set
            {
                if (_pinchOpenSensorColor == value)
                {
                    return;
                }
                _pinchOpenSensorColor = value;
                Notify("PinchOpenSensorColor");
            }
        }
        /// <summary>
        /// Index 0 belongs to TC1 and index 1 to TC2; GetSensorStates updates only the entry of a
        /// thermocycler that is not disabled, so a disabled one keeps its last colour.
        /// </summary>
        private Color[] _lidClosedSensorColor = new Color[2];
        public Color LidClosedSensorColorTC1
        {
            get
            {
                return _lidClosedSensorColor[0];
            }
            set
            {
                if (_lidClosedSensorColor[0] == value)
                {
                    return;
                }
                _lidClosedSensorColor[0] = value;
                Notify("LidClosedSensorColorTC1");
            }
        }

        public Color LidClosedSensorColorTC2
        {
            get
            {
                return _lidClosedSensorColor[1];
            }
            set
            {
                if (_lidClosedSensorColor[1] == value)
                {
                    return;
                }
                _lidClosedSensorColor[1] = value;
                Notify("LidClosedSensorColorTC2");
            }
        }

        /// <summary>
        /// Editable target positions (MoveAxisPosition, read by ExecuteAbsMoveOneAxis) and the
        /// "0.000"-formatted positions of the selected chip, tile and lid locations. Callers write
        /// elements in place and then call Notify with the property name, since an element write
        /// raises nothing.
        /// </summary>
        private string[] _moveAxisPosition = new string[3];
        private string[] _selectedLocationAxisPosition = new string[3];
        private string[] _selectedLocationAxisPositionChipTile = new string[3];
        private string[] _selectedLocationAxisPositionLid = new string[3];

        /// <summary>
        /// Built fresh from the RoboticAxisID names on every read.
        /// </summary>
        public string[] MoveAxisAxisList
        {
            get
            {
                return Enum.GetNames(typeof(RoboticAxisID));
            }
        }

        /// <summary>
        /// Only replacing the whole array notifies here; ExecuteSelectChipLocation and the save
        /// paths write elements and then call Notify("MoveAxisPosition") themselves.
        /// </summary>
        public string[] MoveAxisPosition
        {
            get
            {
                return _moveAxisPosition;
            }
            set
            {
                _moveAxisPosition = value;
                Notify("MoveAxisPosition");
            }
        }

        public string[] SelectedLocationAxisPosition
        {
            get
            {
                return _selectedLocationAxisPosition;
            }
            set
            {
                _selectedLocationAxisPosition = value;
                Notify("SelectedLocationAxisPosition");
            }
        }

        public string[] SelectedLocationAxisPositionChipTile
        {
            get
            {
                return _selectedLocationAxisPositionChipTile;
            }
            set
            {
                _selectedLocationAxisPositionChipTile = value;
                Notify("SelectedLocationAxisPositionChipTile");
            }
        }

        private bool _saveZPosition = false;
        public bool SaveZPosition
        {
            get { return _saveZPosition; }
            set
            {
                if (_saveZPosition == value)
                {
                    return;
                }
                _saveZPosition = value;
                Notify("SaveZPosition");
            }
        }

        public string[] SelectedLocationAxisPositionLid
        {
            get
            {
                return _selectedLocationAxisPositionLid;
            }
            set
            {
                _selectedLocationAxisPositionLid = value;
                Notify("SelectedLocationAxisPositionLid");
            }
        }

        /// <summary>
        /// Per-axis flags in X, Y, Z order, overwritten element by element by
        /// GetCurrentRobotPosition; an indexer write on an ObservableCollection raises its own
        /// collection change event, while replacing the collection through the setters raises no
        /// notification.
        /// </summary>
        private ObservableCollection<bool> _axisInitState = new ObservableCollection<bool>() { false, false, false };
        private ObservableCollection<bool> _axisFreeWheelState = new ObservableCollection<bool>() { false, false, false };

        public ObservableCollection<bool> AxisInitState
        {
            get
            {
                return _axisInitState;
            }
            set
            {
                if (_axisInitState != value)
                {
                    _axisInitState = value;
                }
            }
        }

        public ObservableCollection<bool> AxisFreeWheelState
        {
            get
            {
                return _axisFreeWheelState;
            }
            set
            {
                if (_axisFreeWheelState != value)
                {
                    _axisFreeWheelState = value;
                }
            }
        }

        /// <summary>
        /// Mirrors the wrapper flag; these three read-only properties are re-notified from
        /// CanExecuteAbsoluteMove and CanExecuteGoTo, so they refresh whenever those commands are
        /// re-queried.
        /// </summary>
        public bool ActionMoveChipInProgress
        {
            get
            {
                return _robotPropertyWrapper.AbsoluteMoveInProgress;
            }
        }

        /// <summary>
        /// Example: ExecuteMoveChipTCToWorkingArea sets _directionTCtoWT true and MoveChip then
        /// sets AbsoluteMoveInProgress, so this reads true and ActionWtToTcInProgress reads false
        /// until the move's finally clears the flag.
        /// </summary>
        public bool ActionTcToWtInProgress
        {
            get
            {
                return _directionTCtoWT && _robotPropertyWrapper.AbsoluteMoveInProgress;
            }
        }

        public bool ActionWtToTcInProgress
        {
            get
            {
                return !_directionTCtoWT && _robotPropertyWrapper.AbsoluteMoveInProgress;
            }
        }

        /// <summary>
        /// One increment string per axis, picked from IncrementsXY or IncrementsZ and initialised
        /// to "1.0" in the constructor.
        /// </summary>
        private string[] _selectedIncrementValue = new string[3];

        /// <summary>
        /// Written through out by the relative-move commands when they parse the selected
        /// increment, and read by the worker lambda from this field when it runs.
        /// </summary>
        public float IncrementValueToSend;

        public string SelectedIncrementValueX
        {
            get
            {
                return _selectedIncrementValue[XIndex];
            }
            set
            {
                if (_selectedIncrementValue[XIndex] == value)
                {
                    return;
                }
                _selectedIncrementValue[XIndex] = value;
                Notify("SelectedIncrementValueX");
            }
        }

        public string SelectedIncrementValueY
        {
            get
            {
                return _selectedIncrementValue[YIndex];
            }
            set
            {
                if (_selectedIncrementValue[YIndex] == value)
                {
                    return;
                }
                _selectedIncrementValue[YIndex] = value;
                Notify("SelectedIncrementValueY");
            }
        }

        public string SelectedIncrementValueZ
        {
            get
            {
                return _selectedIncrementValue[ZIndex];
            }
            set
            {
                if (_selectedIncrementValue[ZIndex] == value)
                {
                    return;
                }
                _selectedIncrementValue[ZIndex] = value;
                Notify("SelectedIncrementValueZ");
            }
        }

        /// <summary>
        /// Step choices offered for relative X and Y moves, sent to AxisRelativeMoveMm after
        /// parsing; the Z list stops at 10.0.
        /// </summary>
        public string[] IncrementsXY
        {
            get
            {
                return new string[] { "0.001", "0.01", "0.1", "1.0", "10.0", "100.0" };
            }
        }

        public string[] IncrementsZ
        {
            get
            {
                return new string[] { "0.001", "0.01", "0.1", "1.0", "10.0" };
            }
        }

        /// <summary>
        /// Current X, Y, Z positions, written by GetCurrentRobotPosition through a tuple assignment
        /// into the elements; ExecuteComputeTilesXY reads the X or Y value from here.
        /// </summary>
        private ObservableCollection<float> _axisCurrentPosition = new ObservableCollection<float> { 0, 0, 0 };
        public ObservableCollection<float> AxisCurrentPosition
        {
            get
            {
                return _axisCurrentPosition;
            }
            set
            {
                if (_axisCurrentPosition == value)
                {
                    return;
                }
                _axisCurrentPosition = value;
            }
        }

        private bool _axisAutoMoveOnButtonClick = false;
        public bool AxisAutoMoveOnButtonClick
        {
            get { return _axisAutoMoveOnButtonClick; }
            set
            {
                if (_axisAutoMoveOnButtonClick == value)
                {
                    return;
                }
                _axisAutoMoveOnButtonClick = value;
                Notify("AxisAutoMoveOnButtonClick");
            }
        }

        /// <summary>
        /// Replaced on every NewImage event through UpdateDisplayImage; the equality check compares
        /// references, so each new BitmapImage notifies.
        /// </summary>
        private BitmapImage _bitmap;
        public BitmapImage ImageReceived
        {
            get { return _bitmap; }
            set
            {
                if (_bitmap == value)
                {
                    return;
                }
                _bitmap = value;
                Notify("ImageReceived");
            }
        }

        /// <summary>
        /// Set false while a chip is recorded on the working area and true otherwise by
        /// GetRobotWrapperProperties.
        /// </summary>
        private bool _canSelectChip;
        public bool CanSelectChip
        {
            get { return _canSelectChip; }
            set
            {
                _canSelectChip = value;
                Notify("CanSelectChip");
            }
        }

        /// <summary>
        /// A null array is ignored; otherwise entry 0 is copied to Thermocycler1LidStatus and entry
        /// 1 to Thermocycler2LidStatus, the values the lid and transfer interlocks read, so the
        /// array needs at least two entries.
        /// </summary>
        private LidStatus[] _lidsStatus;
        public LidStatus[] LidStatuses
        {
            get
            {
                return _lidsStatus;
            }
            set
            {
                if (value != null)
                {
                    _lidsStatus = value;
                    Thermocycler1LidStatus = value[0];
                    Thermocycler2LidStatus = value[1];
                    Notify("LidStatuses");
                }
            }
        }

        /// <summary>
        /// Per-thermocycler lid state without notification; the lid toggles and MoveChip compare it
        /// with LidStatus.Closed and LidStatus.NotClosed.
        /// </summary>
        private LidStatus _thermocycler1LidStatus;
        private LidStatus _thermocycler2LidStatus;
        public LidStatus Thermocycler1LidStatus
        {
            get
            {
                return _thermocycler1LidStatus;
            }
            set
            {
                if (_thermocycler1LidStatus == value)
                {
                    return;
                }
                _thermocycler1LidStatus = value;
            }
        }

        public LidStatus Thermocycler2LidStatus
        {
            get
            {
                return _thermocycler2LidStatus;
            }
            set
            {
                if (_thermocycler2LidStatus == value)
                {
                    return;
                }
                _thermocycler2LidStatus = value;
            }
        }

        #region focus sequence

        /// <summary>
        /// Chart data: the ZFocus pair serves the test sequence, the ZB and ZG pairs the two
        /// channels of the adjust sequence. Each SeriesCollection holds one LineSeries whose Values
        /// are replaced with an empty ChartValues when a sequence starts, and each label list holds
        /// positions formatted "0.000".
        /// </summary>
        public SeriesCollection ZFocus_Score { get; set; }
        public List<string> ZFocus_Pts { get; set; }
        public SeriesCollection ZBFocus_Score { get; set; }
        public List<string> ZBFocus_Pts { get; set; }
        public SeriesCollection ZGFocus_Score { get; set; }
        public List<string> ZGFocus_Pts { get; set; }

        /// <summary>
        /// X-axis range of the two charts; reset to scale 20 and max 40 when a sequence starts,
        /// then resized from the point count when it ends.
        /// </summary>
        private int _zFocusChartXMax;
        private int _zFocusChartXScale;
        private int _zFocusChartTestXMax;
        private int _zFocusChartTestXScale;

        public int ZFocusChartXMax
        {
            get { return _zFocusChartXMax; }
            set
            {
                if (_zFocusChartXMax == value)
                {
                    return;
                }
                _zFocusChartXMax = value;
                Notify("ZFocusChartXMax");
            }
        }
        public int ZFocusChartXScale
        {
            get { return _zFocusChartXScale; }
            set
            {
                if (_zFocusChartXScale == value)
                {
                    return;
                }
                _zFocusChartXScale = value;
                Notify("ZFocusChartXScale");
            }
        }
        public int ZFocusChartTestXMax
        {
            get { return _zFocusChartTestXMax; }
            set
            {
                if (_zFocusChartTestXMax == value)
                {
                    return;
                }
                _zFocusChartTestXMax = value;
                Notify("ZFocusChartTestXMax");
            }
        }
        public int ZFocusChartTestXScale
        {
            get { return _zFocusChartTestXScale; }
            set
            {
                if (_zFocusChartTestXScale == value)
                {
                    return;
                }
                _zFocusChartTestXScale = value;
                Notify("ZFocusChartTestXScale");
            }
        }

        /// <summary>
        /// Position with the highest score seen so far for each channel, updated per point in
        /// OnNewFocusPointCalculated; ExecuteComputeTilesZ sends ZB_Calculated and ZG_Calculated to
        /// the service.
        /// </summary>
        private float _zB_Calculated;
        public float ZB_Calculated
        {
            get { return _zB_Calculated; }
            set
            {
                if (_zB_Calculated == value)
                {
                    return;
                }
                _zB_Calculated = value;
                Notify("ZB_Calculated");
            }
        }
        private float _zG_Calculated;
        public float ZG_Calculated
        {
            get { return _zG_Calculated; }
            set
            {
                if (_zG_Calculated == value)
                {
                    return;
                }
                _zG_Calculated = value;
                Notify("ZG_Calculated");
            }
        }
        private float _z_Calculated;
        public float Z_Calculated
        {
            get { return _z_Calculated; }
            set
            {
                if (_z_Calculated == value)
                {
                    return;
                }
                _z_Calculated = value;
                Notify("Z_Calculated");
            }
        }

        /// <summary>
        /// Set false at the start of each adjust sequence and true only when that sequence ends
        /// successfully without a stop request; the "SZ" save path refuses to run while it is
        /// false.
        /// </summary>
        private bool _canSaveZFocusPosition;

        /// <summary>
        /// Raw points of the current sequence, created on first use and cleared in place at the
        /// start of each run; they feed the calculated positions, the chart rescale and the CSV
        /// file.
        /// </summary>
        private List<ZFocusPoco> _zFocus_Pts;
        private List<ZFocusPoco> _zBFocus_Pts;
        private List<ZFocusPoco> _zGFocus_Pts;

        /// <summary>
        /// Chooses where OnNewFocusPointCalculated routes incoming points; it is set before the
        /// sequence is launched so the first point already goes to the right list.
        /// </summary>
        private FocusSequence _focusSequence;

        #endregion

        /// <summary>
        /// True while MoveLidCmd runs; its finally clears it even when the command throws.
        /// </summary>
        private bool _lidMoveInProgress = false;
        public bool LidMoveInProgress
        {
            get 
            { 
                return _lidMoveInProgress; 
            }
            set 
            {
                if (_lidMoveInProgress == value)
                {
                    return;
                }
                _lidMoveInProgress = value;
                Notify("LidMoveInProgress");
            }
        }

        /// <summary>
        /// Entries for TC1 then TC2, set on every connection from _disabledThermo: a disabled
        /// thermocycler's panel is disabled and its name drawn at opacity 0.25.
        /// </summary>
        private List<bool> _thermoPannelEnabled = new List<bool> { true, true };
        private List<float> _thermoNameOpacity = new List<float> { 1, 1 };

        public bool TC1PannelEnabled
        {
            get
            {
                return _thermoPannelEnabled[0];
            }
            set
            {
                if (_thermoPannelEnabled[0] == value)
                {
                    return;
                }
                _thermoPannelEnabled[0] = value;
                Notify("TC1PannelEnabled");
            }
        }

        public bool TC2PannelEnabled
        {
            get
            {
                return _thermoPannelEnabled[1];
            }
            set
            {
                if (_thermoPannelEnabled[1] == value)
                {
                    return;
                }
                _thermoPannelEnabled[1] = value;
                Notify("TC2PannelEnabled");
            }
        }

        public float TC1NameOpacity
        {
            get
            {
                return _thermoNameOpacity[0];
            }
            set
            {
                if (_thermoNameOpacity[0] == value)
                {
                    return;
                }
                _thermoNameOpacity[0] = value;
                Notify("TC1NameOpacity");
            }
        }
        public float TC2NameOpacity
        {
            get
            {
                return _thermoNameOpacity[1];
            }
            set
            {
                if (_thermoNameOpacity[1] == value)
                {
                    return;
                }
                _thermoNameOpacity[1] = value;
                Notify("TC2NameOpacity");
            }
        }

        /// <summary>
        /// Seconds, set in PinchMove from the service's value divided by 1000, for example 1500
        /// becomes 1.5; refreshed on every poll while the pinch moves.
        /// </summary>
        private float _pinchMovementDuration;
        public float PinchMovementDuration
        {
            get
            {
                return _pinchMovementDuration;
            }
            set
            {
                if (_pinchMovementDuration == value)
                {
                    return;
                }
                _pinchMovementDuration = value;
                Notify("PinchMovementDuration");
            }
        }

        public string[] ChipTypeList
        {
            get
            {
                return Enum.GetNames(typeof(ChipType));
            }
        }

        public ObservableCollection<string> TileChambersList { get; set; }
        public int SelectedTileChamber { get; set; }
        public ObservableCollection<string> TileImagesIDList { get; set; }
        public int SelectedImageID { get; set; }

        /// <summary>
        /// Supplies the selected LED, exposure and gain for captures and focus tests, plus exposure
        /// and gain limits; LoadParameters reloads it from the service's camera parameters on
        /// connection.
        /// </summary>
        public IOpticalPropertySetWrapper CurrentOpticalParameterSet { get; }
        /// <summary>
        /// Shared robot state: the move and process flags, the tile on camera and the chip's
        /// working-area location; its RobotPropertyChanged event drives GetRobotWrapperProperties.
        /// </summary>
        public IRobotPropertyWrapper _robotPropertyWrapper { get; }

        #region commands

        /// <summary>
        /// Bound by the view; several take a string parameter whose first character selects the
        /// kind of location ('T', 'W', 'L', 'C' or 'S') and whose second is usually an index digit.
        /// </summary>
        public IDelegateCommandLight OpenPinch { get; }
        public IDelegateCommandLight ClosePinch { get; }
        public IDelegateCommandLight MoveChipTCtoWorkingTrayDelegate { get; }
        public IDelegateCommandLight MoveChipWorkingTrayToTCDelegate { get; }
        public IDelegateCommandLight AbsMoveOneAxisDelegate { get; }
        public IDelegateCommandLight FreeWheelOneAxisDelegate { get; }
        public IDelegateCommandLight StopHoldOneAxisDelegate { get; }
        public IDelegateCommandLight InitOneAxisDelegate { get; }
        public IDelegateCommandLight GoHomeOneAxisDelegate { get; }
        public IDelegateCommandLight RelativeMoveNegativeX { get; }
        public IDelegateCommandLight RelativeMovePositiveX { get; }
        public IDelegateCommandLight RelativeMoveNegativeY { get; }
        public IDelegateCommandLight RelativeMovePositiveY { get; }
        public IDelegateCommandLight RelativeMoveNegativeZ { get; }
        public IDelegateCommandLight RelativeMovePositiveZ { get; }
        public IDelegateCommandLight ApproachLocation { get; }
        public IDelegateCommandLight GoToLocation { get; }
        public IDelegateCommandLight SavePositionParameter { get; }
        public IDelegateCommandLight CancelParameterSave { get; }
        public IDelegateCommandLight MoveChipToWA { get; }
        public IDelegateCommandLight SelectChipLocation { get; }
        public IDelegateCommandLight SelectLidLocation { get; }
        public IDelegateCommandLight ToggleOpenLid { get; }
        public IDelegateCommandLight ToggleCloseLid { get; }
        public IDelegateCommandLight StreamVideo { get; }
        public IDelegateCommandLight StopVideo { get; }
        public IDelegateCommandLight CaptureImage { get; }
        public IDelegateCommandLight StopFocusSequence { get; }
        public IDelegateCommandLight FindZFocus { get; }
        public IDelegateCommandLight MoveChipWaToOptical { get; }
        public IDelegateCommandLight OpenGridSelectChipTile { get; }
        public IDelegateCommandLight AdjustFocus { get; }

        #endregion

        /// <summary>
        /// The commands are built before OnConnectionChanged because a connected start calls
        /// RefreshScreen, which re-queries them, and the wrapper is assigned first because the
        /// predicates read it.
        /// </summary>
        public RobotViewModel(ICommunicationService communicationService, IInformationBar informationBar, IOpticalPropertySetWrapper currentOpticalParameterSet, IRobotPropertyWrapper robotPropertyWrapper, IMenuAdapterHolder menuAdapterHolder)
        {
            _communicationService = communicationService;
            _informationBar = informationBar;
            MenuAdapterHolder = menuAdapterHolder;

            #region instantiante delegatecommand

            // Predicates are shared, so commands that use the same one enable and disable
            // together, for example CaptureImage and AdjustFocus follow CanExecuteFindZFocus.
            OpenPinch = new DelegateCommandLight(ExecuteOpenPinch, CanExecuteOpenPinch);
            ClosePinch = new DelegateCommandLight(ExecuteClosePinch, CanExecuteClosePinch);

            MoveChipTCtoWorkingTrayDelegate = new DelegateCommandLight(ExecuteMoveChipTCToWorkingArea, CanExecuteAbsoluteMove);
            MoveChipWorkingTrayToTCDelegate = new DelegateCommandLight(ExecuteMoveChipWorkingAreaToTC, CanExecuteAbsoluteMove);

            AbsMoveOneAxisDelegate = new DelegateCommandLight<object>(ExecuteAbsMoveOneAxis, CanExecuteAbsMoveOneAxis);
            FreeWheelOneAxisDelegate = new DelegateCommandLight<object>(ExecuteFreeWheelOneAxis, CanExecuteAbsMoveOneAxis);
            StopHoldOneAxisDelegate = new DelegateCommandLight<object>(ExecuteStopHoldOneAxis, CanExecuteAbsMoveOneAxis);
            InitOneAxisDelegate = new DelegateCommandLight<object>(ExecuteInitOneAxis, CanExecuteAbsMoveOneAxis);
            GoHomeOneAxisDelegate = new DelegateCommandLight<object>(ExecuteGoHomeOneAxis, CanExecuteAbsMoveOneAxis);

            RelativeMoveNegativeX = new DelegateCommandLight(ExecuteNegativeRelativeMoveX, CanExecuteRelativeMove);
            RelativeMovePositiveX = new DelegateCommandLight(ExecutePositiveRelativeMoveX, CanExecuteRelativeMove);
            RelativeMoveNegativeY = new DelegateCommandLight(ExecuteNegativeRelativeMoveY, CanExecuteRelativeMove);
            RelativeMovePositiveY = new DelegateCommandLight(ExecutePositiveRelativeMoveY, CanExecuteRelativeMove);
            RelativeMoveNegativeZ = new DelegateCommandLight(ExecuteNegativeRelativeMoveZ, CanExecuteRelativeMove);
            RelativeMovePositiveZ = new DelegateCommandLight(ExecutePositiveRelativeMoveZ, CanExecuteRelativeMove);

            ApproachLocation = new DelegateCommandLight<object>(ExecuteGoToLocationApproach, CanExecuteGoTo);
            GoToLocation = new DelegateCommandLight<object>(ExecuteGoToLocation, CanExecuteGoTo);

            SavePositionParameter = new DelegateCommandLight<object>(ExecuteSavePositionParameter, CanExecuteSavePositionParameter);
            CancelParameterSave = new DelegateCommandLight(ExecuteCancelParameterSave, CanExecuteCancelParameterSave);

            SelectChipLocation = new DelegateCommandLight<object>(ExecuteSelectChipLocation, CanExecuteSelectChip);

            MoveChipToWA = new DelegateCommandLight(ExecuteMoveChipToWA, CanExecuteMoveChipToWA);

            OpenGridSelectChipTile = new DelegateCommandLight(ExecuteOpenGridSelectChipTile, CanExecuteOpenGridSelectChipTile);

            StreamVideo = new DelegateCommandLight(ExecuteStreamVideo, CanExecuteStreamVideo);
            StopVideo = new DelegateCommandLight(ExecuteStopVideo, CanExecuteStopVideo);
            // Capture shares the focus predicate, so no photo can be taken while a focus sequence
            // holds ProcessInProgress.
            CaptureImage = new DelegateCommandLight(ExecuteCaptureImage, CanExecuteFindZFocus);

            SelectLidLocation = new DelegateCommandLight<object>(ExecuteSelectLidLocation, CanExecuteSelectLid);
            ToggleOpenLid = new DelegateCommandLight<String>(ExecuteToggleOpenLid, CanExecuteToggleOpenCloseLid);
            ToggleCloseLid = new DelegateCommandLight<String>(ExecuteToggleCloseLid, CanExecuteToggleOpenCloseLid);
            FindZFocus = new DelegateCommandLight(ExecuteFindZFocus, CanExecuteFindZFocus);
            AdjustFocus = new DelegateCommandLight(ExecuteAdjustZFocus, CanExecuteFindZFocus);
            StopFocusSequence = new DelegateCommandLight(ExecuteStopFocusSequenceZFocus, CanExecuteStopZFocus);

            #endregion

            // Goes through the setters; "1.0" is one of the offered increments, so the selectors
            // start on a valid entry.
            SelectedIncrementValueX = "1.0";
            SelectedIncrementValueY = "1.0";
            SelectedIncrementValueZ = "1.0";
            // Cancel stays unavailable until a chip position has been saved.
            _canCancelParameterSave = false;

            CurrentOpticalParameterSet = currentOpticalParameterSet;
            _robotPropertyWrapper = robotPropertyWrapper;
            // Subscribed before the final GetRobotWrapperProperties call so later wrapper changes
            // are picked up too.
            _robotPropertyWrapper.RobotPropertyChanged += RobotPropertyWrapperPropertyChanged;

            // Synchronises the initial connection state; when connected this reads the disabled
            // thermocycler, loads camera parameters and re-queries the commands.
            OnConnectionChanged(_communicationService.IsMainServiceActive());
            // Keys used as the axis command parameters; the per-axis commands resolve both the
            // array index and the robot axis from them.
            AxisIndex.Add("X", XIndex);
            AxisIndex.Add("Y", YIndex);
            AxisIndex.Add("Z", ZIndex);
            AxisID.Add("X", RoboticAxisID.RobotAxisX);
            AxisID.Add("Y", RoboticAxisID.RobotAxisY);
            AxisID.Add("Z", RoboticAxisID.RobotAxisZ);

            // One line series per chart with tiny point markers; the focus handlers replace its
            // Values at the start of each sequence.
            ZFocus_Score = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "",
                    PointGeometrySize = 1
                }
            };

            ZFocus_Pts = new List<string>();

            ZBFocus_Score = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "",
                    PointGeometrySize = 1
                }
            };

            ZBFocus_Pts = new List<string>();

            ZGFocus_Score = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "",
                    PointGeometrySize = 1
                }
            };

            ZGFocus_Pts = new List<string>();

            // Initial test and adjust chart range: a scale of 20 and a maximum of 40.
            ZFocusChartXScale = 20;
            ZFocusChartXMax = ZFocusChartXScale * 2;

            ZFocusChartTestXScale = 20;
            ZFocusChartTestXMax = ZFocusChartTestXScale * 2;

            // Y-axis labels rounded to two decimals, for example 3.14159 shows as "3.14".
            YFormatter = value => Math.Round((float)value, 2).ToString();

            CanSelectChip = true;

            // Created empty before GetRobotLocations fills them; each entry costs one
            // GetRoboticLocationPosition request to the service.
            TCLocations = new ObservableCollection<RobotLocationSs>();
            WALocations = new ObservableCollection<RobotLocationSs>();
            LidsLocations = new ObservableCollection<RobotLocationSs>();
            XYSettingsTileLocations = new ObservableCollection<RobotLocationSs>();
            
            //Initialize robot locations list containing names and positions in mm of each locations
            GetRobotLocations();
            _communicationService.ConnectionChanged += OnConnectionChanged;
            _communicationService.MainServiceStatusChanged += OnMainServiceStatusChanged;
            _communicationService.NewImage += OnNewImageArrived;

            _communicationService.NewFocusPointCalculated += OnNewFocusPointCalculated;

            // Enum order gives each chamber the index that the FindIndex lookup in
            // GetRobotWrapperProperties later returns; every descriptor calls MoveChipTileToCamera
            // when one of its tiles is chosen.
            _chipChambersList = new ObservableCollection<ChipChamberDesc>();
            foreach (RubyChamber chamber in Enum.GetValues<RubyChamber>())
            {
                _chipChambersList.Add(new(MoveChipTileToCamera, CanMoveChipTileToCamera) { Name = chamber });
            }

            // If the pinch holds a chip with no recorded tile, UpdateChipInPinchState seeds the
            // wrapper state, and GetRobotWrapperProperties then applies it to the selection, the
            // tile highlight and the grid visibility.
            UpdateChipInPinchState();
            GetRobotWrapperProperties();
        }

        /// <summary>
        /// Ignores which property changed and re-derives everything from the wrapper.
        /// </summary>
        private void RobotPropertyWrapperPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            GetRobotWrapperProperties();
        }

        /// <summary>
        /// Works from ChipWALocation: when set, it moves the tile highlight to TileOnCamera,
        /// selects the matching working-area entry and hides the transfer grid; when null, it
        /// clears the highlight and shows the grid. It always ends by re-querying the motion
        /// commands, except when an unexpected location throws out of the switch.
        /// </summary>
        private void GetRobotWrapperProperties()
        {
            if (_robotPropertyWrapper.ChipWALocation != null)
            {
                // Unhighlights the previous tile first so only one tile stays highlighted when the
                // tile on camera changes.
                if (_idxSelectedTile != null)
                {
                    ChipChambersList[(int)_idxSelectedTile].TileBackgroundColor[_idxSelectedTileImage] = NotSelectedItemColor;
                }

                if (_robotPropertyWrapper.TileOnCamera != null)
                {
                    // FindIndex returns -1 when no chamber descriptor has that name, and indexing
                    // ChipChambersList with -1 on the next lines would throw.
                    var (chamber, image) = (ValueTuple < RubyChamber, RubyTileImage >)_robotPropertyWrapper.TileOnCamera;
                    _idxSelectedTile = (_chipChambersList.ToList()).FindIndex(s => s.Name == chamber);
                    // The tile image enum value is used directly as the index into the chamber's
                    // background colour array.
                    _idxSelectedTileImage = (int)image;
                    ChipChambersList[(int)_idxSelectedTile].TileBackgroundColor[_idxSelectedTileImage] = SelectedItemColor;
                }

                // Maps the tray to a selection parameter, for example WorkingTray_2 becomes "W1"
                // and selects WALocations[1]; any other value posts "Invalid WA!" and throws to
                // whoever raised the change.
                switch (_robotPropertyWrapper.ChipWALocation)
                {
                    case RoboticLocation.WorkingTray_1:
                        ExecuteSelectChipLocation("W0");
                        break;
                    case RoboticLocation.WorkingTray_2:
                        ExecuteSelectChipLocation("W1");
                        break;
                    case RoboticLocation.WorkingTray_3:
                        ExecuteSelectChipLocation("W2");
                        break;
                    default:
                        _informationBar.Enqueue("Invalid WA!");
                        throw new InvalidEnumArgumentException();
                }
                // While a chip sits out on the working area the transfer grid is hidden and chip
                // selection is blocked.
                SelectTransferGridVisibility = Visibility.Hidden;
                CanSelectChip = false;
            }
            else
            {
                if (_idxSelectedTile != null)
                {
                    ChipChambersList[(int)_idxSelectedTile].TileBackgroundColor[_idxSelectedTileImage] = NotSelectedItemColor;
                    _idxSelectedTile = null;
                }
                SelectTransferGridVisibility = Visibility.Visible;
                CanSelectChip = true;
            }
            RaiseRobotMoveCanExecuteChange();
        }

        /// <summary>
        /// Re-queries every motion, lid, focus and save command; call it after any change to the
        /// wrapper's move or process flags so buttons reflect them.
        /// </summary>
        private void RaiseRobotMoveCanExecuteChange()
        {
            MoveChipToWA.RaiseCanExecuteChanged();
            MoveChipTCtoWorkingTrayDelegate.RaiseCanExecuteChanged();
            MoveChipWorkingTrayToTCDelegate.RaiseCanExecuteChanged();
            AbsMoveOneAxisDelegate.RaiseCanExecuteChanged();
            FreeWheelOneAxisDelegate.RaiseCanExecuteChanged();
            StopHoldOneAxisDelegate.RaiseCanExecuteChanged();
            InitOneAxisDelegate.RaiseCanExecuteChanged();
            GoHomeOneAxisDelegate.RaiseCanExecuteChanged();
            RelativeMoveNegativeX.RaiseCanExecuteChanged();
            RelativeMovePositiveX.RaiseCanExecuteChanged();
            RelativeMoveNegativeY.RaiseCanExecuteChanged();
            RelativeMovePositiveY.RaiseCanExecuteChanged();
            RelativeMoveNegativeZ.RaiseCanExecuteChanged();
            RelativeMovePositiveZ.RaiseCanExecuteChanged();
            ApproachLocation.RaiseCanExecuteChanged();
            GoToLocation.RaiseCanExecuteChanged();
            ToggleOpenLid.RaiseCanExecuteChanged();
            ToggleCloseLid.RaiseCanExecuteChanged();
            FindZFocus?.RaiseCanExecuteChanged();
            AdjustFocus?.RaiseCanExecuteChanged();
            SavePositionParameter?.RaiseCanExecuteChanged();
            CaptureImage?.RaiseCanExecuteChanged();
            OpenGridSelectChipTile.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// On the tab at index 1, the flash LED is forced to the blue LED, unless a process is running, in
        /// which case the current LED is left alone.
        /// </summary>
        public void ForceBlueChannelIfNeeded()
        {
            // Runs from the SelectedAdjustTabIndex setter only when the index actually changes, so
            // leaving and re-entering tab 1 forces blue again.
            if (_selectedAdjustTabIndex == 1 && !_robotPropertyWrapper.ProcessInProgress)
            {
                _robotPropertyWrapper.ForceSelectedLed(FlashLedsID.Led1_Blue);
            }
        }

        /// <summary>
        /// Shared by FindZFocus, AdjustFocus and CaptureImage: a connected service and no process
        /// in progress.
        /// </summary>
        private bool CanExecuteFindZFocus()
        {
            return _isMainServiceActived && !_robotPropertyWrapper.ProcessInProgress;
        }

        public Func<double, string> YFormatter { get; set; }

        /// <summary>
        /// Sets the shared process flag and re-queries the four commands gated on it; both focus
        /// sequences call it at their start and in their finally blocks.
        /// </summary>
        public void SetProcessInProgress(bool value)
        {
            _robotPropertyWrapper.ProcessInProgress = value;
            FindZFocus?.RaiseCanExecuteChanged();
            AdjustFocus?.RaiseCanExecuteChanged();
            SavePositionParameter?.RaiseCanExecuteChanged();
            CaptureImage?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Runs the adjust sequence on a worker: reset state, clear both charts on the UI thread,
        /// clear the point lists, launch, then poll until the command ends. Points arrive meanwhile
        /// through OnNewFocusPointCalculated; on success the charts get a closing label and a new
        /// range, and both channels are written to CSV.
        /// </summary>
        private void ExecuteAdjustZFocus()
        {
            RoboticCmdPoco cmd = null;

            Task.Run(() =>
            {
                try
                {
                    // Set before launching so the first incoming point is routed to the B or G
                    // list instead of the test list.
                    _focusSequence = FocusSequence.ADJUST;
                    _canSaveZFocusPosition = false;
                    // Cleared here and set by ExecuteStopFocusSequenceZFocus; it decides below
                    // whether the result may be saved.
                    _stopAskByUser = false;
                    SetProcessInProgress(true);
                    // Dispatcher.Invoke blocks the worker until the UI thread has emptied the
                    // charts, so no point can be added to an old series after the launch.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ZBFocus_Score[0].Values = new ChartValues<float>();
                        ZGFocus_Score[0].Values = new ChartValues<float>();
                        ZBFocus_Pts.Clear();
                        ZGFocus_Pts.Clear();
                        ZFocusChartXScale = 20;
                        ZFocusChartXMax = ZFocusChartXScale * 2;
                    }
                    );

                    // Lists are created on first use and cleared in place on later runs.
                    _zBFocus_Pts ??= new List<ZFocusPoco>();
                    _zBFocus_Pts.Clear();
                    _zGFocus_Pts ??= new List<ZFocusPoco>();
                    _zGFocus_Pts.Clear();
                    // A null command returns at once; the finally block still clears
                    // ProcessInProgress.
                    cmd = _communicationService.LaunchAdjustZFocus();

                    if (cmd == null)
                    {
                        return;
                    }
                    // Polls every 200 ms; each check returns a fresh command object that replaces
                    // cmd.
                    while (cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                    {
                        Thread.Sleep(200);
                        cmd = _communicationService.CheckRobotCmdStatus(cmd);
                    }

                    // On failure the error is traced and shown, and the method returns before
                    // enabling the save or writing the CSV.
                    if (cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
                    {
                        Trace.TraceError("Adjust Z Focus - " + cmd.ErrorMessage, cmd.ErrorCode, cmd.ErrorMessage);
                        UiThreadDispatcher.Dispatch(() =>
                        {
                            new CustomMessageBox("Error", cmd.ErrorMessage ?? "", "ExecuteAdjustZFocus").ShowDialog();
                        }, DispatcherPriority.Send);
                        return;
                    }

                    // A sequence that ends successfully after the user asked to stop still draws
                    // and writes its points, but its result cannot be saved.
                    if (!_stopAskByUser)
                    {
                        _canSaveZFocusPosition = true;
                    }
                    UiThreadDispatcher.Dispatch(() =>
                    {
                        if (_zBFocus_Pts.Count > 1)
                        {
                            // Adds one label one step past the last position, with the step taken
                            // from the first two points; for positions 10.000, 10.050 … 10.500 it
                            // adds "10.550".
                            ZBFocus_Pts.Add((_zBFocus_Pts[^1].Position + _zBFocus_Pts[1].Position - _zBFocus_Pts[0].Position).ToString("0.000"));
                        }
                        if (_zGFocus_Pts.Count > 1)
                        {
                            ZGFocus_Pts.Add((_zGFocus_Pts[^1].Position + _zGFocus_Pts[1].Position - _zGFocus_Pts[0].Position).ToString("0.000"));
                        }
                        // Range follows the label count: 11 points give 12 labels, so the scale
                        // becomes 6 and the maximum 12.
                        if (_zBFocus_Pts.Count > 1)
                        {
                            ZFocusChartXScale = ZBFocus_Pts.Count / 2;
                            ZFocusChartXMax = ZBFocus_Pts.Count;
                        }

                    }, DispatcherPriority.Send);

                    // The CSV is skipped inside the call when either channel collected no point.
                    SaveZFocusInCsv(_zBFocus_Pts, _zGFocus_Pts);
                }
                finally
                {
                    // Always releases the process flag, whether the sequence succeeded, failed or
                    // threw.
                    SetProcessInProgress(false);
                }
            }
            ).ContinueWith(t =>
            {
                // Runs only when the worker faulted; the lock serialises ManageException calls
                // coming from concurrent workers.
                lock (_communicationService)
                {
                    t.ManageException("ExecuteAdjustZFocus");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Throws before any worker starts, so a missing LED surfaces on the calling thread.
        /// </summary>
        private void CheckSelectedLed()
        {
            if (CurrentOpticalParameterSet.SelectedLed == null)
            {
                throw new Exception("Please select a LED");
            }
        }

        /// <summary>
        /// Runs the test sequence with the selected LED's current and flash id; the flow mirrors
        /// ExecuteAdjustZFocus with a single channel and no save gate.
        /// </summary>
        private void ExecuteFindZFocus()
        {
            RoboticCmdPoco cmd = null;
            
            // Checked on the calling thread; the LED is read again inside the worker.
            CheckSelectedLed();

            Task.Run(() =>
            {
                try
                {
                    _focusSequence = FocusSequence.TEST;
                    SetProcessInProgress(true);

                    // Read once; these same values go to the launch request and the CSV header.
                    int ledCurrentValue = CurrentOpticalParameterSet.SelectedLed.CurrentValue;
                    int flashLed = (int)CurrentOpticalParameterSet.SelectedLed.FlashLedID;

                    // A flash id of 0 or below or a current of 0 returns before the charts are
                    // cleared or anything is launched, leaving the previous results displayed.
                    if ((flashLed <= 0) || (ledCurrentValue == 0))
                    {
                        return;
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ZFocus_Score[0].Values = new ChartValues<float>();
                        ZFocus_Pts.Clear();
                        ZFocusChartTestXScale = 20;
                        ZFocusChartTestXMax = ZFocusChartTestXScale * 2;
                    }
                    );

                    _zFocus_Pts ??= new List<ZFocusPoco>();
                    _zFocus_Pts.Clear();
                    cmd = _communicationService.LaunchTestZFocus(ledCurrentValue, flashLed);

                    if (cmd == null)
                    {
                        return;
                    }
                    while (cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                    {
                        Thread.Sleep(200);
                        cmd = _communicationService.CheckRobotCmdStatus(cmd);
                    }

                    if (cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
                    {
                        Trace.TraceError("Find Best Z Focus - " + cmd.ErrorMessage, cmd.ErrorCode, cmd.ErrorMessage);
                        UiThreadDispatcher.Dispatch(() =>
                        {
                            new CustomMessageBox("Error", cmd.ErrorMessage ?? "", "ExecuteFindZFocus").ShowDialog();
                        }, DispatcherPriority.Send);
                        return;
                    }

                    UiThreadDispatcher.Dispatch(() =>
                    {
                        if (_zFocus_Pts.Count > 1)
                        {
                            // Same closing label as the adjust sequence, but the range follows the
                            // raw point count: 21 points give a scale of 10 (integer division) and
                            // a maximum of 20.
                            ZFocus_Pts.Add((_zFocus_Pts[^1].Position + _zFocus_Pts[1].Position - _zFocus_Pts[0].Position).ToString("0.000"));
                            ZFocusChartTestXScale = _zFocus_Pts.Count / 2;
                            ZFocusChartTestXMax = ZFocusChartTestXScale * 2;
                        }
                    }, DispatcherPriority.Send);

                    // Written after every successful test; with no points the file holds only its
                    // two header lines.
                    SaveZFocusInCsv(ledCurrentValue, flashLed, _zFocus_Pts);
                }
                finally
                {
                    SetProcessInProgress(false);
                }
            }
            ).ContinueWith(t =>
            {
                lock (_communicationService)
                {
                    t.ManageException("ExecuteFindZFocus");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Routes each point by _focusSequence: the test sequence fills _zFocus_Pts, the adjust
        /// sequence fills the B list when IndexPt is 1 and the G list for any other index. The
        /// matching calculated position becomes that of the first point with the highest score.
        /// </summary>
        private void OnNewFocusPointCalculated(ZFocusPoco focusPoint)
        {
            SeriesCollection Focus_Score = null;
            List<string> Focus_Pts = null;

            // The list updates and calculated positions run on the thread raising the event; only
            // the chart updates are dispatched to the UI thread.
            if (_focusSequence == FocusSequence.TEST)
            {
                _zFocus_Pts.Add(focusPoint);
                Focus_Score = ZFocus_Score;
                Focus_Pts = ZFocus_Pts;
                // Ties go to the earliest point: scores 0.2 at 1.000, 0.8 at 1.100 and 0.8 at
                // 1.200 give 1.100.
                Z_Calculated = _zFocus_Pts.FirstOrDefault(a => a.Score == _zFocus_Pts.Max(d => d.Score)).Position;
            }
            else
            {
                // IndexPt 1 is the B channel; every other index counts as G.
                if (focusPoint.IndexPt == 1)
                {
                    _zBFocus_Pts.Add(focusPoint);
                    Focus_Score = ZBFocus_Score;
                    Focus_Pts = ZBFocus_Pts;
                    ZB_Calculated = _zBFocus_Pts.FirstOrDefault(a => a.Score == _zBFocus_Pts.Max(d => d.Score)).Position;
                }
                else
                {
                    _zGFocus_Pts.Add(focusPoint);
                    Focus_Score = ZGFocus_Score;
                    Focus_Pts = ZGFocus_Pts;
                    ZG_Calculated = _zGFocus_Pts.FirstOrDefault(a => a.Score == _zGFocus_Pts.Max(d => d.Score)).Position;
                }
            }

            // Label and value are appended together so the chart's X labels stay aligned with its
            // scores.
            UiThreadDispatcher.Dispatch(() =>
            {
                Focus_Pts.Add(focusPoint.Position.ToString("0.000"));
                Focus_Score[0].Values.Add(focusPoint.Score);
            }, DispatcherPriority.Send);
        }

        private bool CanExecuteStopZFocus()
        {
            return _isMainServiceActived;
        }

        /// <summary>
        /// Read by the adjust sequence only, to withhold the save after a stop.
        /// </summary>
        private bool _stopAskByUser;
        /// <summary>
        /// Sets the flag before asking the service to stop so the adjust worker sees it once its
        /// poll loop ends.
        /// </summary>
        private void ExecuteStopFocusSequenceZFocus()
        {
            _stopAskByUser = true;
            _communicationService.StopFocusSequence();
        }

        /// <summary>
        /// Writes one test run to the focus images folder, created if missing, as a channel and
        /// current line, a header, then one "position;score" line per point at three decimals, for
        /// example "12.345;0.678".
        /// </summary>
        private static void SaveZFocusInCsv(int currentInLed, int selectedLed, List<ZFocusPoco> zFocus_Pts)
        {
            string path = EnvironmentManager.QX700InstrumentControllerImagesFocusFolderCreateIfNotExist().FullName;
            // The timestamp resolves to the second, and File.WriteAllLines overwrites an existing
            // file, so two runs on the same channel within one second keep only the last.
            string filePath = $"ZTest_Channel_{selectedLed}_{DateTime.Now:yyyy_MM_dd_HH_mm_ss}.csv";

            List<string> fileContent = new List<string>() { $"Channel: {selectedLed} - CurrentInLed: {currentInLed}mA", "Position;FocusScore;" };
            foreach (ZFocusPoco pt in zFocus_Pts)
            {
                fileContent.Add($"{pt.Position:0.000};{pt.Score:0.000}");
            }
            File.WriteAllLines(Path.Combine(path, filePath), fileContent);
        }

        /// <summary>
        /// Writes the B block then the G block, each under its own header, into one adjust file.
        /// </summary>
        private static void SaveZFocusInCsv(List<ZFocusPoco> zBFocus_Pts, List<ZFocusPoco> zGFocus_Pts)
        {
            // Returns without writing when either channel has no point.
            if (zBFocus_Pts.Count == 0 || zGFocus_Pts.Count == 0)
            {
                return;
            }
            string path = EnvironmentManager.QX700InstrumentControllerImagesFocusFolderCreateIfNotExist().FullName;
            string filePath = $"ZAutoAdjust_ChannelBlue_{DateTime.Now:yyyy_MM_dd_HH_mm_ss}.csv";

            // Same folder and three-decimal "position;score" lines as the test file.
            List<string> fileContent = new List<string>() { "PositionZB;FocusScoreZB;" };

            foreach (ZFocusPoco pt in zBFocus_Pts)
            {
                fileContent.Add($"{pt.Position:0.000};{pt.Score:0.000}");
            }

            fileContent.Add("PositionZG;FocusScoreZG");

            foreach (ZFocusPoco pt in zGFocus_Pts)
            {
                fileContent.Add($"{pt.Position:0.000};{pt.Score:0.000}");
            }
            File.WriteAllLines(Path.Combine(path, filePath), fileContent);
        }

        private bool CanExecuteStopVideo()
        {
            return _isMainServiceActived;
        }

        private void ExecuteStopVideo()
        {
            _communicationService.StopVideoStream();
        }

        private bool CanExecuteStreamVideo()
        {
            return _isMainServiceActived;
        }

        /// <summary>
        /// Streaming uses the white-LED exposure and gain from the service with the limits of the
        /// current parameter set; the parameters are sent before the stream starts.
        /// </summary>
        private void ExecuteStreamVideo()
        {
            double exposure = _communicationService.GetWhiteLedExposureParameter();
            int gain = _communicationService.GetWhiteLedGainParameter();

            CameraParametersPoco parameters = new CameraParametersPoco()
            {
                Exposure = exposure,
                Gain = gain,
                ExposureMax = CurrentOpticalParameterSet.ExposureMax,
                ExposureMin = CurrentOpticalParameterSet.ExposureMin,
                GainMax = CurrentOpticalParameterSet.GainMax,
                GainMin = CurrentOpticalParameterSet.GainMin
            };

            // Parameters must reach the service before StartVideoStream so the stream opens with
            // them.
            _communicationService.SendParameters(parameters);
            _communicationService.StartVideoStream(0);
        }

        /// <summary>
        /// Unlike streaming, capture uses the exposure and gain of the current parameter set and
        /// flashes the selected LED; CheckSelectedLed throws first when none is selected.
        /// </summary>
        private void ExecuteCaptureImage()
        {
            CheckSelectedLed();

            var parameters = new CameraParametersPoco()
            {
                Exposure = CurrentOpticalParameterSet.Exposure,
                Gain = CurrentOpticalParameterSet.Gain,
                ExposureMax = CurrentOpticalParameterSet.ExposureMax,
                ExposureMin = CurrentOpticalParameterSet.ExposureMin,
                GainMax = CurrentOpticalParameterSet.GainMax,
                GainMin = CurrentOpticalParameterSet.GainMin
            };
            _communicationService.SendParameters(parameters);
            // Runs synchronously on the calling thread; the picture arrives later through the
            // NewImage event.
            _communicationService.TakePhoto(CurrentOpticalParameterSet.SelectedLed.CurrentValue, (int)CurrentOpticalParameterSet.SelectedLed.FlashLedID);
        }

        /// <summary>
        /// Parses the tile position name case-insensitively and sends the current X or Y robot
        /// position for it; called from the save path with two characters, for example "SX1" gives
        /// "X1".
        /// </summary>
        private void ExecuteComputeTilesXY(string tilePos)
        {
            if (!Enum.TryParse(tilePos, true, out Tile_XYPosition tileType))
            {
                throw new ManagedException("Unknown Tile XY Position: " + tilePos);
            }

            // A name starting with 'X' sends the current X position, any other name the current Y
            // position.
            float position = tilePos[0] == 'X' ? AxisCurrentPosition[XIndex] : AxisCurrentPosition[YIndex];

            _communicationService.ComputeAndSaveChipTilesXYPositions(tileType, position);
        }

        /// <summary>
        /// The parameter is "T" or "W" followed by a digit, turned into an index by subtracting
        /// '0', for example "T4" selects TCLocations[4], a TC2 entry. It moves the highlight,
        /// records the selection and copies the location's positions into the target and display
        /// arrays.
        /// </summary>
        private void ExecuteSelectChipLocation(object sender)
        {
            string sEnd = sender as string;
            char type = sEnd[0];
            int index = sEnd[1] - '0';

            //Update color item
            if (type == 'T')
            {
                // Clears the previous thermocycler highlight and only the text colour of the
                // working-area entry, so the working-area choice stays marked by its background.
                if (_idxSelectedTermocyclerChip != null)
                {
                    TCLocations[(int)_idxSelectedTermocyclerChip].BackgroundColor = NotSelectedItemColor;
                    TCLocations[(int)_idxSelectedTermocyclerChip].TextColor = NotSelectedItemTextColor;
                }
                if (_idxSelectedWorkingAreaChip != null)
                {
                    WALocations[(int)_idxSelectedWorkingAreaChip].TextColor = NotSelectedItemTextColor;
                }
                // Indices 0 to 2 belong to TC1 and 3 to 5 to TC2; a choice on the disabled one
                // returns before anything new is selected or copied.
                if ((index < 3 && _disabledThermo == ThermoID.TC1) || (index >= 3 && _disabledThermo == ThermoID.TC2))
                {
                    return;
                }

                _idxSelectedTermocyclerChip = index;
                _selectedChipLocationToAdjust = TCLocations[index];
                TCLocations[index].BackgroundColor = SelectedItemColor;
                TCLocations[index].TextColor = SelectedItemTextColor;
            }
            else if (type == 'W')
            {
                if (_idxSelectedWorkingAreaChip != null)
                {
                    WALocations[(int)_idxSelectedWorkingAreaChip].BackgroundColor = NotSelectedItemColor;
                    WALocations[(int)_idxSelectedWorkingAreaChip].TextColor = NotSelectedItemTextColor;
                }
                if (_idxSelectedTermocyclerChip != null)
                {
                    TCLocations[(int)_idxSelectedTermocyclerChip].TextColor = NotSelectedItemTextColor;
                }

                _idxSelectedWorkingAreaChip = index;
                _selectedChipLocationToAdjust = WALocations[index];
                WALocations[index].BackgroundColor = SelectedItemColor;
                WALocations[index].TextColor = SelectedItemTextColor;
            }

            // The target fields get the default float text so an absolute move can reuse the full
            // value, while the display fields get three decimals.
            MoveAxisPosition[XIndex] = _selectedChipLocationToAdjust.XPositionMm.ToString();
            MoveAxisPosition[YIndex] = _selectedChipLocationToAdjust.YPositionMm.ToString();
            MoveAxisPosition[ZIndex] = _selectedChipLocationToAdjust.ZPositionMm.ToString();

            SelectedLocationAxisPosition[XIndex] = _selectedChipLocationToAdjust.XPositionMm.ToString("0.000");
            SelectedLocationAxisPosition[YIndex] = _selectedChipLocationToAdjust.YPositionMm.ToString("0.000");
            SelectedLocationAxisPosition[ZIndex] = _selectedChipLocationToAdjust.ZPositionMm.ToString("0.000");
            // The arrays were changed element by element, so both notifications are raised
            // explicitly.
            Notify("MoveAxisPosition");
            Notify("SelectedLocationAxisPosition");
        }

        /// <summary>
        /// The parameter is a thermocycler digit and an end letter: 'C' picks the closed lid
        /// location, any other letter the open one, for example "2O" selects LidsLocations[3]. Any
        /// digit other than '1' is treated as TC2.
        /// </summary>
        private void ExecuteSelectLidLocation(object sender)
        {
            string sEnd = sender as string;
            char index = sEnd[0];
            char end = sEnd[1];

            //Update color item
            if (_selectedLidLocationToAdjust != null)
            {
                _selectedLidLocationToAdjust.BackgroundColor = NotSelectedItemColor;
                _selectedLidLocationToAdjust.TextColor = NotSelectedItemTextColor;
            }

            int lidIndex;
            if (index == '1')
            {
                if (_disabledThermo == ThermoID.TC1)
                {
                    return;
                }

                // Maps to the index constants, for example "1C" gives LidLocTC1Closed, which is 0.
                lidIndex = end == 'C' ? LidLocTC1Closed : LidLocTC1Open;
            }
            else
            {
                if (_disabledThermo == ThermoID.TC2)
                {
                    return;
                }

                lidIndex = end == 'C' ? LidLocTC2Closed : LidLocTC2Open;
            }

            _selectedLidLocationToAdjust = LidsLocations[lidIndex];
            LidsLocations[lidIndex].BackgroundColor = SelectedItemColor;
            LidsLocations[lidIndex].TextColor = SelectedItemTextColor;

            MoveAxisPosition[XIndex] = _selectedLidLocationToAdjust.XPositionMm.ToString();
            MoveAxisPosition[YIndex] = _selectedLidLocationToAdjust.YPositionMm.ToString();
            MoveAxisPosition[ZIndex] = _selectedLidLocationToAdjust.ZPositionMm.ToString();
            SelectedLocationAxisPositionLid[XIndex] = _selectedLidLocationToAdjust.XPositionMm.ToString("0.000");
            SelectedLocationAxisPositionLid[YIndex] = _selectedLidLocationToAdjust.YPositionMm.ToString("0.000");
            SelectedLocationAxisPositionLid[ZIndex] = _selectedLidLocationToAdjust.ZPositionMm.ToString("0.000");
            Notify("MoveAxisPosition");
            Notify("SelectedLocationAxisPositionLid");
        }

        /// <summary>
        /// Opens the chosen lid on a worker after the interlock check. Convert.ToInt32 returns an
        /// int, so idx is never null; a null parameter converts to 0 and, like any value other than
        /// 1, selects TC2, while a non-numeric string throws FormatException.
        /// </summary>
        private void ExecuteToggleOpenLid(String lidSelected)
        {
            // Same parsing as CanExecuteToggleOpenCloseLid, so the command state and the action
            // agree on which lid is meant.
            int? idx = Convert.ToInt32(lidSelected);
            if (idx != null)
            {
                ThermoID thermoId;
                LidRequest tcLidReq = LidRequest.Open;
                if (idx == 1)
                {
                    thermoId = ThermoID.TC1;
                    if (thermoId == _disabledThermo)
                    {
                        return;
                    }

                    // Only one lid may be away from closed at a time: a request is refused while
                    // the other lid reports NotClosed, with the exception thrown on the calling
                    // thread.
                    if (Thermocycler2LidStatus == LidStatus.NotClosed)
                    {
                        throw new ManagedException("Impossible to open or close the lid because the other lid is not closed");
                    }
                }
                else
                {
                    thermoId = ThermoID.TC2;
                    if (thermoId == _disabledThermo)
                    {
                        return;
                    }

                    if (Thermocycler1LidStatus == LidStatus.NotClosed)
                    {
                        throw new ManagedException("Impossible to open or close the lid because the other lid is not closed");
                    }
                }

                // The lid move runs on a worker; faults are handed to ManageException under the
                // service lock.
                Task.Run(() =>
                    {
                        MoveLidCmd(thermoId, tcLidReq);
                    }
                    ).ContinueWith(t =>
                    {
                        lock (_communicationService)
                        {
                            t.ManageException("MoveLidCmd");
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);
            } 
        }

        /// <summary>
        /// Mirror of ExecuteToggleOpenLid that sends LidRequest.Close, with the same parsing,
        /// disabled-thermocycler skip and other-lid interlock.
        /// </summary>
        private void ExecuteToggleCloseLid(String lidSelected)
        {
            int? idx = Convert.ToInt32(lidSelected);
            if (idx != null)
            {
                ThermoID thermoId;
                LidRequest tcLidReq = LidRequest.Close;
                if (idx == 1)
                {
                    thermoId = ThermoID.TC1;
                    if (thermoId == _disabledThermo)
                    {
                        return;
                    }

                    if (Thermocycler2LidStatus == LidStatus.NotClosed)
                    {
                        throw new ManagedException("Impossible to open or close the lid because the other lid is not closed");
                    }
                }
                else
                {
                    thermoId = ThermoID.TC2;
                    if (thermoId == _disabledThermo)
                    {
                        return;
                    }

                    if (Thermocycler1LidStatus == LidStatus.NotClosed)
                    {
                        throw new ManagedException("Impossible to open or close the lid because the other lid is not closed");
                    }
                }

                Task.Run(() =>
                    {
                        MoveLidCmd(thermoId, tcLidReq);
                    }
                    ).ContinueWith(t =>
                    {
                        lock (_communicationService)
                        {
                            t.ManageException("MoveLidCmd");
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Sends a nonblocking lid request and polls it to completion; LidMoveInProgress spans the
        /// whole call and is cleared in finally.
        /// </summary>
        private void MoveLidCmd(ThermoID thId, LidRequest lidReq)
        {
            LidMoveInProgress = true;
            try
            {
                // The last argument is passed straight through to the service.
                var cmd = _communicationService.MoveLid(thId, lidReq, CallingMode.Nonblocking, true);
                while (cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                {
                    Thread.Sleep(200);
                    cmd = _communicationService.CheckRobotCmdStatus(cmd);
                }

                if (cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
                {
                    Trace.TraceError("Move Lid {0} - {1} ({2})", lidReq, cmd.ErrorMessage, cmd.ErrorCode);
                    UiThreadDispatcher.Dispatch(() =>
                    {
                        new CustomMessageBox("Error", cmd.ErrorMessage ?? "", "MoveLidCmd").ShowDialog();
                    }, DispatcherPriority.Send);
                    return;
                }
            }
            finally
            {
                LidMoveInProgress = false;
            }
        }

        /// <summary>
        /// The first character picks the list, 'T' for thermocycler and anything else for working
        /// area, and the digit picks the entry, for example "W2" gives WALocations[2].
        /// </summary>
        private RobotLocationSs GetLocationSs(string idLocationSs)
        {
            char type = idLocationSs[0];
            int idx = idLocationSs[1] - '0';

            return type == 'T' ? TCLocations[idx] : WALocations[idx];
        }

        /// <summary>
        /// Overwrites the entry's X, Y and Z with the positions the service now holds for its
        /// location.
        /// </summary>
        private void GetRobotLocationPositions(RobotLocationSs locSS)
        {
            LocationPositionPoco robotLocationsPos = _communicationService.GetRoboticLocationPosition(locSS.Location);
            (locSS.XPositionMm, locSS.YPositionMm, locSS.ZPositionMm) = robotLocationsPos.SelectedLocationPosition;
        }

        /// <summary>
        /// The cast keeps the numeric enum value, so each AdjustableRoboticLocation must share its
        /// value with the RoboticLocation it stands for.
        /// </summary>
        private RobotLocationSs RobotLocationSsBuilder(AdjustableRoboticLocation loc)
        {
            RobotLocationSs locationSs = new RobotLocationSs()
            {
                Location = (RoboticLocation)loc,
                Adjustable = true,
                BackgroundColor = NotSelectedItemColor,
                TextColor = NotSelectedItemTextColor
            };
            GetRobotLocationPositions(locationSs);
            return locationSs;
        }

        /// <summary>
        /// The range loops step through enum values, so TC1_1 to TC1_3, TC2_1 to TC2_3 and
        /// WorkingTray_1 to WorkingTray_3 must be consecutive values; the add order fixes the
        /// indices used by the selection parameters and the lid constants.
        /// </summary>
        private void GetRobotLocations()
        {
            TCLocations.Clear();
            WALocations.Clear();
            
            //TC1
            for (AdjustableRoboticLocation i = AdjustableRoboticLocation.TC1_1; i <= AdjustableRoboticLocation.TC1_3; i++)
            {
                TCLocations.Add(RobotLocationSsBuilder(i));
            }
            //TC2
            for (AdjustableRoboticLocation i = AdjustableRoboticLocation.TC2_1; i <= AdjustableRoboticLocation.TC2_3; i++)
            {
                TCLocations.Add(RobotLocationSsBuilder(i));
            }
            //WA
            for (AdjustableRoboticLocation i = AdjustableRoboticLocation.WorkingTray_1; i <= AdjustableRoboticLocation.WorkingTray_3; i++)
            {
                WALocations.Add(RobotLocationSsBuilder(i));
            }
            //Lids
            LidsLocations.Add(RobotLocationSsBuilder(AdjustableRoboticLocation.TC1_LidClosed));
            // Lid entries go in the order the LidLoc constants expect: TC1 closed, TC1 open, TC2
            // closed, TC2 open.
            LidsLocations.Add(RobotLocationSsBuilder(AdjustableRoboticLocation.TC1_LidOpen));
            LidsLocations.Add(RobotLocationSsBuilder(AdjustableRoboticLocation.TC2_LidClosed));
            LidsLocations.Add(RobotLocationSsBuilder(AdjustableRoboticLocation.TC2_LidOpen));
            //Parameters/Settings/XY Tiles
            XYSettingsTileLocations.Add(RobotLocationSsBuilder(AdjustableRoboticLocation.RubyTile_A1_1));
            XYSettingsTileLocations.Add(RobotLocationSsBuilder(AdjustableRoboticLocation.RubyTile_A2_1));
            XYSettingsTileLocations.Add(RobotLocationSsBuilder(AdjustableRoboticLocation.RubyTile_H1_1));
        }

        /// <summary>
        /// With a tile on camera, the wrapper moves the chip back to the working area on a worker;
        /// otherwise nothing is moved and only the transfer grid is shown again.
        /// </summary>
        private void ExecuteMoveChipToWA()
        {
            if (_robotPropertyWrapper.TileOnCamera != null)
            {
                Task.Run(() =>
                {
                    _robotPropertyWrapper.MoveChipBackToWA();
                }
                ).ContinueWith(t =>
                {
                    lock (_communicationService)
                    {
                        t.ManageException("ExecuteMoveChipToWA");
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            else
            {
                SelectTransferGridVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Blocked while an absolute move or a process runs.
        /// </summary>
        private bool CanExecuteMoveChipToWA()
        {
            return _isMainServiceActived && !_robotPropertyWrapper.AbsoluteMoveInProgress && !_robotPropertyWrapper.ProcessInProgress;
        }

        public void StopStreamVideo()
        {
            _communicationService.StopVideoStream();
        }

        private bool CanMoveChipTileToCamera(RubyChamber chamber, RubyTileImage image)
        {
            return true;
        }

        /// <summary>
        /// Uses the selected working-area entry as the source; with no selection the cast of the
        /// null index throws InvalidOperationException inside the worker, which is then reported
        /// through ManageException.
        /// </summary>
        private void MoveChipTileToCamera(RubyChamber chamber, RubyTileImage image)
        {
            Task.Run(() =>
            {
                _robotPropertyWrapper.MoveChipTileToCamera(WALocations[(int)_idxSelectedWorkingAreaChip].Location, chamber, image);
            }
            ).ContinueWith(t =>
            {
                lock (_communicationService)
                {
                    t.ManageException("MoveChipTileToCamera");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Runs on each global timer tick while subscribed; polling stops while the service is
        /// inactive, and a failed poll is dropped, leaving the previous values on screen.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            if (!_isMainServiceActived)
            {
                return;
            }
            try
            {
                GetCurrentRobotPosition();
                GetSensorStates();
            }
            catch
            {
                //silently drop any communication error
            }
        }

        /// <summary>
        /// Detaches the connection, service-status, image and wrapper handlers; the timer handler
        /// is removed separately through UnsubscribeToGlobalTimer.
        /// </summary>
        public void Dispose()
        {
            _communicationService.ConnectionChanged -= OnConnectionChanged;
            _communicationService.MainServiceStatusChanged -= OnMainServiceStatusChanged;
            _communicationService.NewImage -= OnNewImageArrived;
            _robotPropertyWrapper.RobotPropertyChanged -= RobotPropertyWrapperPropertyChanged;
        }

        #region update UI

        private void OnNewImageArrived(ImagePoco img)
        {
            UpdateDisplayImage(img);
        }

        /// <summary>
        /// Disables both pinch commands, sends a nonblocking pinch request and polls it, updating
        /// the displayed movement duration on each pass; the finally re-enables the commands even
        /// when the request throws.
        /// </summary>
        private void PinchMove(PinchRequest request)
        {
            _movePinchCdeInProgress = true;
            OpenPinch.RaiseCanExecuteChanged();
            ClosePinch.RaiseCanExecuteChanged();
            try
            {
                RoboticCmdPoco cmd = _communicationService.MovePinch(request, CallingMode.Nonblocking);
                while (cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                {
                    Thread.Sleep(200);
                    // Read from the service properties and scaled by 1/1000 before display.
                    PinchMovementDuration = _communicationService.RobotProperties.PinchMovementDuration / 1000f;
                    cmd = _communicationService.CheckRobotCmdStatus(cmd);
                }

                if (cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
                {
                    Trace.TraceError("PinchMove request:{0} - {1} ({2})", request, cmd.ErrorMessage, cmd.ErrorCode);
                    UiThreadDispatcher.Dispatch(() =>
                    {
                        new CustomMessageBox("Error", cmd.ErrorMessage ?? "", "PinchMove").ShowDialog();
                    }, DispatcherPriority.Send);
                    return;
                }
            }
            finally
            {
                _movePinchCdeInProgress = false;
                OpenPinch.RaiseCanExecuteChanged();
                ClosePinch.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Open and close only differ in the request they pass; each runs PinchMove on a worker so
        /// the UI stays responsive while it polls.
        /// </summary>
        private void ExecuteOpenPinch()
        {
            Task.Run(() =>
            {
                PinchMove(PinchRequest.Open);
            }
            ).ContinueWith(t =>
            {
                lock (_communicationService)
                {
                    t.ManageException("ExecuteOpenPinch");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void ExecuteClosePinch()
        {
            Task.Run(() =>
            {
                PinchMove(PinchRequest.Close);
            }
            ).ContinueWith(t =>
            {
                lock (_communicationService)
                {
                    t.ManageException("ExecuteClosePinch");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Performs a chip transfer with AbsoluteMoveInProgress held for the whole call; both ends
        /// are checked against the thermocycler rules first. A disabled thermocycler returns
        /// silently, a closed lid on that thermocycler or a not-closed lid on the other one throws,
        /// and working-area ends pass unchecked.
        /// </summary>
        private void MoveChip(RoboticLocation From, RoboticLocation To, MovementSet movementSet)
        {
            _robotPropertyWrapper.AbsoluteMoveInProgress = true;
            try
            {
                // Example: From TC1_2 with Thermocycler1LidStatus Closed throws "Transfer
                // impossible because the lid is closed"; with TC2's lid NotClosed it throws the
                // other-lid message instead.
                switch (From)
                {
                    case RoboticLocation.TC1_1:
                    case RoboticLocation.TC1_2:
                    case RoboticLocation.TC1_3:
                        if (_disabledThermo == ThermoID.TC1)
                        {
                            return;
                        }
                        if (Thermocycler1LidStatus == LidStatus.Closed)
                        {
                            throw new ManagedException("Transfer impossible because the lid is closed");
                        }

                        if (Thermocycler2LidStatus == LidStatus.NotClosed)
                        {
                            throw new ManagedException("Transfer impossible because the other lid is not closed");
                        }
                        break;
                    case RoboticLocation.TC2_1:
                    case RoboticLocation.TC2_2:
                    case RoboticLocation.TC2_3:
                        if (_disabledThermo == ThermoID.TC2)
                        {
                            return;
                        }
                        if (Thermocycler2LidStatus == LidStatus.Closed)
                        {
                            throw new ManagedException("Transfer impossible because the lid is closed");
                        }

                        if (Thermocycler1LidStatus == LidStatus.NotClosed)
                        {
                            throw new ManagedException("Transfer impossible because the other lid is not closed");
                        }
                        break;
                    default:
                        break;
                }

                // The destination gets the same checks as the source, so a working area to
                // thermocycler transfer is refused on the same lid states.
                switch (To)
                {
                    case RoboticLocation.TC1_1:
                    case RoboticLocation.TC1_2:
                    case RoboticLocation.TC1_3:
                        if (_disabledThermo == ThermoID.TC1)
                        {
                            return;
                        }
                        if (Thermocycler1LidStatus == LidStatus.Closed)
                        {
                            throw new ManagedException("Transfer impossible because the lid is closed");
                        }

                        if (Thermocycler2LidStatus == LidStatus.NotClosed)
                        {
                            throw new ManagedException("Transfer impossible because the other lid is not closed");
                        }
                        break;
                    case RoboticLocation.TC2_1:
                    case RoboticLocation.TC2_2:
                    case RoboticLocation.TC2_3:
                        if (_disabledThermo == ThermoID.TC2)
                        {
                            return;
                        }
                        if (Thermocycler2LidStatus == LidStatus.Closed)
                        {
                            throw new ManagedException("Transfer impossible because the lid is closed");
                        }

                        if (Thermocycler1LidStatus == LidStatus.NotClosed)
                        {
                            throw new ManagedException("Transfer impossible because the other lid is not closed");
                        }
                        break;
                    default:
                        break;
                }


                // Sent only after both checks pass; it is polled like every other robot command.
                var cmd = _communicationService.MoveChip(From, To, movementSet);
                while (cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                {
                    Thread.Sleep(200);
                    cmd = _communicationService.CheckRobotCmdStatus(cmd);
                }

                if (cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
                {
                    Trace.TraceError("MoveChip From:{0} To:{1}- {2} ({3})", From, To, cmd.ErrorMessage, cmd.ErrorCode);
                    UiThreadDispatcher.Dispatch(() =>
                    {
                        new CustomMessageBox("Error", cmd.ErrorMessage ?? "", "MoveChip").ShowDialog();
                    }, DispatcherPriority.Send);
                    return;
                }
                // Posted only on success; a failed command returns earlier after its message box.
                _informationBar.Enqueue("Chip moved");
            }
            finally
            {
                // Cleared even when a check throws, so the move commands become available again.
                _robotPropertyWrapper.AbsoluteMoveInProgress = false;
            }
        }

        /// <summary>
        /// These checks throw plain exceptions that the transfer and grid commands catch and post
        /// to the information bar.
        /// </summary>
        private void VerifyTCSelectedLocations()
        {
            if (_idxSelectedTermocyclerChip == null)
            {
                throw new Exception("Select Thermocycler location!");
            }
        }

        private void VerifyWASelectedLocations()
        {
            if (_idxSelectedWorkingAreaChip == null)
            {
                throw new Exception("Select Working Area location!");
            }
        }

        private void VerifySelectedLocationsForTansfer()
        {
            VerifyTCSelectedLocations();
            VerifyWASelectedLocations();
        }

        /// <summary>
        /// 'C' requires a chip location and 'L' a lid location; any other character passes, and the
        /// GoTo commands then use the lid location.
        /// </summary>
        private void VerifySelectedLocation(char locationType)
        {
            if ((locationType == 'C' && _selectedChipLocationToAdjust == null)
                || (locationType == 'L' && _selectedLidLocationToAdjust == null))
            {
                throw new Exception("Select location!");
            }
        }

        /// <summary>
        /// One position request plus six per-axis flag requests on every tick; the tuple assignment
        /// writes the three collection elements in place.
        /// </summary>
        private void GetCurrentRobotPosition()
        {
            LocationPositionPoco position = _communicationService.GetCurrentPosition();
            (AxisCurrentPosition[XIndex], AxisCurrentPosition[YIndex], AxisCurrentPosition[ZIndex]) = position.CurrentRobotPosition;
            
            // Element writes keep the same collection instances the view is bound to.
            _axisInitState[XIndex] = _communicationService.AxisIsPositionOK(RoboticAxisID.RobotAxisX);
            _axisInitState[YIndex] = _communicationService.AxisIsPositionOK(RoboticAxisID.RobotAxisY);
            _axisInitState[ZIndex] = _communicationService.AxisIsPositionOK(RoboticAxisID.RobotAxisZ);

            _axisFreeWheelState[XIndex] = _communicationService.AxisIsFreeWheel(RoboticAxisID.RobotAxisX);
            _axisFreeWheelState[YIndex] = _communicationService.AxisIsFreeWheel(RoboticAxisID.RobotAxisY);
            _axisFreeWheelState[ZIndex] = _communicationService.AxisIsFreeWheel(RoboticAxisID.RobotAxisZ);
        }

        /// <summary>
        /// Reads the home sensors, lid statuses and pinch state, then derives colours: Green for
        /// home triggered, pinch open or lid closed, Gray otherwise.
        /// </summary>
        private void GetSensorStates()
        {
            RobotSensorStatesPoco sensorState = _communicationService.GetRobotSensors();
            XHomeSensorColor = sensorState.XHomeSensor ? Colors.Green : Colors.Gray;
            YHomeSensorColor = sensorState.YHomeSensor ? Colors.Green : Colors.Gray;
            ZHomeSensorColor = sensorState.ZHomeSensor ? Colors.Green : Colors.Gray;

            LidStatuses = _communicationService.GetLidsStatuses().LidStatuses;

            SensorStatus = _communicationService.RobotGetPinchState();
            PinchOpenSensorColor = _sensorStatus == PinchStatus.Open ? Colors.Green : Colors.Gray;

            // A disabled thermocycler's lid colour is not updated, so it keeps whatever it showed
            // last; the status array is indexed by the ThermoID value cast to int.
            if (_disabledThermo != ThermoID.TC1)
            {
                LidClosedSensorColorTC1 = (_lidsStatus[(int)ThermoID.TC1] ==  LidStatus.Closed) ? Colors.Green : Colors.Gray;
            }
            if (_disabledThermo != ThermoID.TC2)
            {
                LidClosedSensorColorTC2 = (_lidsStatus[(int)ThermoID.TC2] == LidStatus.Closed) ? Colors.Green : Colors.Gray;
            }
        }

        #endregion
        #region Relay Execution changed

        /// <summary>
        /// Starts a thermocycler to working-area transfer: sets the direction first, checks both
        /// selections (a missing one posts its message and starts nothing), then runs MoveChip on a
        /// worker with the partitioned-chip movement set.
        /// </summary>
        private void ExecuteMoveChipTCToWorkingArea()
        {
            try
            {
                // Set before the checks, so the direction changes even when the transfer is then
                // refused.
                _directionTCtoWT = true;
                VerifySelectedLocationsForTansfer();

                // Locations are resolved on the calling thread, so a selection change after the
                // click does not alter the running transfer.
                RoboticLocation From = TCLocations[(int)_idxSelectedTermocyclerChip].Location;
                RoboticLocation To = WALocations[(int)_idxSelectedWorkingAreaChip].Location;

                // Faults from MoveChip, including its lid interlock exceptions, reach
                // ManageException through this continuation.
                Task.Run(() =>
                {
                    MoveChip(From, To, MovementSet.PartitionedChip);
                }
                ).ContinueWith(t =>
                {
                    lock (_communicationService)
                    {
                        t.ManageException("ExecuteMoveChipTCToWorkingArea");
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                _informationBar.Enqueue(ex.Message);
            }
        }

        /// <summary>
        /// Reverse transfer from the working area back to the thermocycler, using the
        /// non-partitioned movement set.
        /// </summary>
        private void ExecuteMoveChipWorkingAreaToTC()
        {
            try
            {
                _directionTCtoWT = false;
                VerifySelectedLocationsForTansfer();

                RoboticLocation From = WALocations[(int)_idxSelectedWorkingAreaChip].Location;
                RoboticLocation To = TCLocations[(int)_idxSelectedTermocyclerChip].Location;

                Task.Run(() =>
                {
                    MoveChip(From, To, MovementSet.NonPartitionedChip);
                }
                ).ContinueWith(t =>
                {
                    lock (_communicationService)
                    {
                        t.ManageException("ExecuteMoveChipWorkingAreaToTC");
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                _informationBar.Enqueue(ex.Message);
            }
        }

        /// <summary>
        /// Requires a working-area selection, then hides the transfer grid so the tile grid can be
        /// used.
        /// </summary>
        private void ExecuteOpenGridSelectChipTile()
        {
            try
            {
                VerifyWASelectedLocations();
                SelectTransferGridVisibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                _informationBar.Enqueue(ex.Message);
            }
        }

        /// <summary>
        /// Moves one axis to the absolute position typed for it; the parameter "X", "Y" or "Z"
        /// selects the axis and its target field. ExecuteAxisCommand runs the command on a worker
        /// and clears both move flags when it ends.
        /// </summary>
        private void ExecuteAbsMoveOneAxis(object sender)
        {
            // Throws a ManagedException with an error code on the calling thread unless the module
            // reports READY.
            if (_communicationService.RobotProperties.Status != ModuleStatus.READY)
            {
                throw new ManagedException(ErrorCodes.NotAuthorizedStatus, "Not authorized status");
            }
            RoboticAxisID axis = AxisID[sender as string];
            int of = AxisIndex[sender as string];
            // An empty or unparsable target posts a message and starts nothing, for example "12.5"
            // parses to 12.5 while "abc" is rejected.
            if (string.IsNullOrEmpty(MoveAxisPosition[of]) || !Utility.Conversions.TryParseStrToFloat(MoveAxisPosition[of], out float absPos))
            {
                _informationBar.Enqueue("Absolute position is incorrect");
                return;
            }
            Task.Run(() =>
            {
                ExecuteAxisCommand(axis, () => { return _communicationService.AxisAbsoluteMoveMm(axis, absPos, CallingMode.Nonblocking); }, nameof(ExecuteAbsMoveOneAxis), "Axis moved");
            }
            ).ContinueWith(t =>
            {
                lock (_communicationService)
                {
                    t.ManageException("ExecuteAbsMoveOneAxis");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Runs synchronously on the calling thread and reports success unconditionally once the
        /// call returns.
        /// </summary>
        private void ExecuteFreeWheelOneAxis(object sender)
        {
            RoboticAxisID axis = AxisID[sender as string];
            _communicationService.AxisFreeWheel(axis);
            _informationBar.Enqueue("Axis in FreeWheel");
        }

        private void ExecuteStopHoldOneAxis(object sender)
        {
            RoboticAxisID axis = AxisID[sender as string];
            _communicationService.AxisSoftStopAndHold(axis);
            _informationBar.Enqueue("Axis position held");
        }

        /// <summary>
        /// Common completion path for the single-axis commands: run the request, poll every 200 ms,
        /// show a message box on failure, otherwise post infoExecOK unless it is empty. The finally
        /// clears both move flags whichever one the caller had set.
        /// </summary>
        private void ExecuteAxisCommand(RoboticAxisID axis, Func<RoboticCmdPoco> axisCmd, string functionName, string infoExecOK)
        {
            try
            {
                RoboticCmdPoco cmd = axisCmd();
                while (cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                {
                    Thread.Sleep(200);
                    cmd = _communicationService.CheckRobotCmdStatus(cmd);
                }

                if (cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
                {
                    Trace.TraceError($"{functionName} Axis:{axis} - {cmd.ErrorMessage}");
                    UiThreadDispatcher.Dispatch(() =>
                    {
                        new CustomMessageBox("Error", cmd.ErrorMessage ?? "", "ExecuteAxisCommand").ShowDialog();
                    }, DispatcherPriority.Send);

                    return;
                }

                // The relative moves pass an empty text, so small jogs post nothing.
                if (infoExecOK != "")
                {
                    _informationBar.Enqueue(infoExecOK);
                }
            }
            finally
            {
                // Both flags are cleared here, so a single-axis command also releases a flag set
                // by another command.
                _robotPropertyWrapper.AbsoluteMoveInProgress = false;
                _robotPropertyWrapper.RelativeMoveInProgress = false;
            }
        }

        /// <summary>
        /// Home search and go-home run through ExecuteAxisCommand on a worker and differ only in
        /// the request and the success text.
        /// </summary>
        private void ExecuteInitOneAxis(object sender) 
        {
            RoboticAxisID axis = AxisID[sender as string];
            Task.Run(() =>
            {
                ExecuteAxisCommand(axis, () => { return _communicationService.AxisHomeSearch(axis, CallingMode.Nonblocking); }, nameof(ExecuteInitOneAxis), "Axis initialized");
            }
            ).ContinueWith(t =>
            {
                lock (_communicationService)
                {
                    t.ManageException("ExecuteInitOneAxis");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
        /// <summary>
        /// Sends the axis to its home position rather than searching for it.
        /// </summary>
        private void ExecuteGoHomeOneAxis(object sender)
        {
            RoboticAxisID axis = AxisID[sender as string];
            Task.Run(() =>
            {
                ExecuteAxisCommand(axis, () => { return _communicationService.AxisGoHomePosition(axis, CallingMode.Nonblocking); }, nameof(ExecuteGoHomeOneAxis), "Axis moved to home");
            }
            ).ContinueWith(t =>
            {
                lock (_communicationService)
                {
                    t.ManageException("ExecuteGoHomeOneAxis");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Saves the Z tile positions for the Ruby chip from the calculated B and G focus positions.
        /// Return codes: 0 updated, -1 unknown chip, -2 no first tile position, -3 identical y tile
        /// positions, anything else a generic error.
        /// </summary>
        private void ExecuteComputeTilesZ()
        {
            try
            {
                // Sends the two positions found by the last adjust sequence; the "SZ" save path
                // only calls this after a successful, unstopped run.
                int ret = _communicationService.ComputeAndSaveChipTilesZPositions(ChipType.Ruby, ZB_Calculated, ZG_Calculated);

                // The return code only chooses the message; any exception is caught and its
                // message posted instead.
                if (ret == 0)
                {
                    _informationBar.Enqueue("Parameters updated");
                }
                else if (ret == -1)
                {
                    _informationBar.Enqueue("Unkown chip");
                }
                else if (ret == -2)
                {
                    _informationBar.Enqueue("Failed to find first tile position parameter!");
                }
                else if (ret == -3)
                {
                    _informationBar.Enqueue("y tile positions are the same! Abort computing...");
                }
                else
                {
                    _informationBar.Enqueue("Error updating parameters");
                }
            }
            catch (Exception ex)
            {
                _informationBar.Enqueue(ex.Message);
            }
        }

        #endregion
        #region Relative and Absolute Moves

        /// <summary>
        /// Direction 1 moves positive and 0 negative, as the six relative commands pass them.
        /// </summary>
        private void MoveAxisInternal(RoboticAxisID axis, float Pos, byte Direction)
        { 
            ExecuteAxisCommand(axis, () => { return _communicationService.AxisRelativeMoveMm(axis, Pos, Direction, CallingMode.Nonblocking); }, nameof(MoveAxisInternal), "");
        }

        /// <summary>
        /// Drives to a stored location, passing the approach flag to the service; only
        /// AbsoluteMoveInProgress is cleared in finally, as that is the flag the GoTo commands set.
        /// </summary>
        private void MoveToLocationInternal(RoboticLocation To, bool approach)
        {
            try
            {
                var cmd = _communicationService.GoToLocation(To, approach);
                while (cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                {
                    Thread.Sleep(200);
                    cmd = _communicationService.CheckRobotCmdStatus(cmd);
                }

                if (cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
                {
                    Trace.TraceError($"{nameof(MoveToLocationInternal)} Location:{To} Approach:{approach} - {cmd.ErrorMessage}");
                    UiThreadDispatcher.Dispatch(() =>
                    {
                        new CustomMessageBox("Error", cmd.ErrorMessage ?? "", "MoveToLocationInternal").ShowDialog();
                    }, DispatcherPriority.Send);
                    return;
                }
                _informationBar.Enqueue("Location reached");
            }
            finally
            {
                // Cleared even when the request throws, so the GoTo and move commands come back.
                _robotPropertyWrapper.AbsoluteMoveInProgress = false;
            }
        }

        /// <summary>
        /// Parses the selected increment, for example "0.1" gives 0.1; a failed parse posts a
        /// message and moves nothing. The flag is set before the worker starts so the move commands
        /// grey out at once.
        /// </summary>
        private void ExecutePositiveRelativeMoveX()
        {
            if (!Utility.Conversions.TryParseStrToFloat(_selectedIncrementValue[XIndex], out IncrementValueToSend))
            {
                _informationBar.Enqueue("Failed to convert '" + _selectedIncrementValue[XIndex] + "' value to float!");
                return;
            }
            // ExecuteAxisCommand's finally clears this flag when the move ends.
            _robotPropertyWrapper.RelativeMoveInProgress = true;

            // The worker reads IncrementValueToSend from the field when it runs.
            Task.Run(() =>
            {
                MoveAxisInternal(RoboticAxisID.RobotAxisX, IncrementValueToSend, 1);
            }
            ).ContinueWith(t =>
            {
                lock (_communicationService)
                {
                    t.ManageException("ExecutePositiveRelativeMoveX");
                }
            });
        }

        /// <summary>
        /// The remaining relative moves repeat the X-positive flow with their own axis and
        /// direction 0 or 1.
        /// </summary>
        private void ExecuteNegativeRelativeMoveX()
        {
            if (!Utility.Conversions.TryParseStrToFloat(_selectedIncrementValue[XIndex], out IncrementValueToSend))
            {
                _informationBar.Enqueue("Failed to convert '" + _selectedIncrementValue[XIndex] + "' value to float!");
                return;
            }
            _robotPropertyWrapper.RelativeMoveInProgress = true;

            Task.Run(() =>
            {
                MoveAxisInternal(RoboticAxisID.RobotAxisX, IncrementValueToSend, 0);
            }
            ).ContinueWith(t =>
            {
                lock (_communicationService)
                {
                    t.ManageException("ExecuteNegativeRelativeMoveX");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void ExecutePositiveRelativeMoveY()
        {
            if (!Utility.Conversions.TryParseStrToFloat(_selectedIncrementValue[YIndex], out IncrementValueToSend))
            {
                _informationBar.Enqueue("Failed to convert '" + _selectedIncrementValue[YIndex] + "' value to float!");
                return;
            }
            _robotPropertyWrapper.RelativeMoveInProgress = true;

            Task.Run(() =>
            {
                MoveAxisInternal(RoboticAxisID.RobotAxisY, IncrementValueToSend, 1);
            }
            ).ContinueWith(t =>
            {
                lock (_communicationService)
                {
                    t.ManageException("ExecutePositiveRelativeMoveY");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void ExecuteNegativeRelativeMoveY()
        {
            if (!Utility.Conversions.TryParseStrToFloat(_selectedIncrementValue[YIndex], out IncrementValueToSend))
            {
                _informationBar.Enqueue("Failed to convert '" + _selectedIncrementValue[YIndex] + "' value to float!");
                return;
            }
            _robotPropertyWrapper.RelativeMoveInProgress = true;

            Task.Run(() =>
            {
                MoveAxisInternal(RoboticAxisID.RobotAxisY, IncrementValueToSend, 0);
            }
            ).ContinueWith(t =>
            {
                lock (_communicationService)
                {
                    t.ManageException("ExecuteNegativeRelativeMoveY");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void ExecutePositiveRelativeMoveZ()
        {
            if (!Utility.Conversions.TryParseStrToFloat(_selectedIncrementValue[ZIndex], out IncrementValueToSend))
            {
                _informationBar.Enqueue("Failed to convert '" + _selectedIncrementValue[ZIndex] + "' value to float!");
                return;
            }
            _robotPropertyWrapper.RelativeMoveInProgress = true;

            Task.Run(() =>
            {
                MoveAxisInternal(RoboticAxisID.RobotAxisZ, IncrementValueToSend, 1);
            }
            ).ContinueWith(t =>
            {
                lock (_communicationService)
                {
                    t.ManageException("ExecutePositiveRelativeMoveZ");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void ExecuteNegativeRelativeMoveZ()
        {
            if (!Utility.Conversions.TryParseStrToFloat(_selectedIncrementValue[ZIndex], out IncrementValueToSend))
            {
                _informationBar.Enqueue("Failed to convert '" + _selectedIncrementValue[ZIndex] + "' value to float!");
                return;
            }
            _robotPropertyWrapper.RelativeMoveInProgress = true;

            Task.Run(() =>
            {
                MoveAxisInternal(RoboticAxisID.RobotAxisZ, IncrementValueToSend, 0);
            }
            ).ContinueWith(t =>
            {
                lock (_communicationService)
                {
                    t.ManageException("ExecuteNegativeRelativeMoveZ");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// The parameter's first character chooses the chip ('C') or lid location; a missing
        /// selection throws inside the try and is posted to the information bar.
        /// </summary>
        private void ExecuteGoToLocation(object sender)
        {
            try
            {
                char locationType = (sender as string)[0];
                VerifySelectedLocation(locationType);
                _robotPropertyWrapper.AbsoluteMoveInProgress = true;

                Task.Run(() =>
                {
                    // The location field is read when the worker runs, not when the command was
                    // issued.
                    MoveToLocationInternal((locationType == 'C' ? _selectedChipLocationToAdjust : _selectedLidLocationToAdjust).Location, false);
                }
                ).ContinueWith(t =>
                {
                    lock (_communicationService)
                    {
                        t.ManageException("ExecuteGoToLocation");
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                _informationBar.Enqueue(ex.Message);
            }
        }

        /// <summary>
        /// Same as ExecuteGoToLocation but asks the service for the approach position.
        /// </summary>
        private void ExecuteGoToLocationApproach(object sender)
        {
            try
            {
                char locationType = (sender as string)[0];
                VerifySelectedLocation(locationType);
                _robotPropertyWrapper.AbsoluteMoveInProgress = true;

                Task.Run(() =>
                {
                    MoveToLocationInternal((locationType == 'C' ? _selectedChipLocationToAdjust : _selectedLidLocationToAdjust).Location, true);
                }
                ).ContinueWith(t =>
                {
                    lock (_communicationService)
                    {
                        t.ManageException("ExecuteGoToLocationApproach");
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                _informationBar.Enqueue(ex.Message);
            }
        }
        #endregion
        #region parameters

        /// <summary>
        /// Value and location captured just before a chip position save, so
        /// ExecuteCancelParameterSave can write the old values back once.
        /// </summary>
        private (float, float, float) _previousParameterSavedValue;
        private RobotLocationSs _previousParameterSavedLocSs;

        /// <summary>
        /// The parameter's first character chooses what to save: 'S' for tile settings, 'L' for a
        /// lid position, 'T' or 'W' for a chip position. Each branch writes the robot's current
        /// position or computed values into the service parameters and reloads the display; any
        /// exception posts its message and skips "Parameter saved !".
        /// </summary>
        private void ExecuteSavePositionParameter(object sender)
        {
            try
            {
                string sParam = sender as string;
                if (sParam == null)
                {
                    return;
                }

                char type = sParam[0];
                switch (type)
                {
                    // "SZ…" saves the Z tile positions from the focus result; any other "S"
                    // parameter computes X or Y tile positions.
                    case 'S':
                        if (sParam[1] == 'Z')
                        {
                            if (!_canSaveZFocusPosition)
                            {
                                _informationBar.Enqueue("The positions have not yet been calculated!");
                                return;
                            }
                            ExecuteComputeTilesZ();
                        }
                        else
                        {
                            // Characters 1 and 2 form the tile position name, for example "SX1"
                            // gives "X1".
                            ExecuteComputeTilesXY(sParam.Substring(1, 2));
                            // The third character, when a digit from 1 to the entry count, picks
                            // the tile entry to reload: "SX2" reloads XYSettingsTileLocations[1].
                            if (int.TryParse(sParam[2].ToString(), out int zType) && zType > 0 && zType <= XYSettingsTileLocations.Count)
                            {
                                GetRobotLocationPositions(XYSettingsTileLocations[zType - 1]);
                                Notify("XYSettingsTileLocations");
                            }
                        }
                        break;
                    case 'L':
                        // The rest of the parameter selects the lid, for example "L1C" selects
                        // "1C"; a disabled thermocycler leaves the previous lid selected, which
                        // then receives the save.
                        ExecuteSelectLidLocation(sParam[1..]);

                        //Save current position to Tc Lid position
                        _communicationService.SaveCurrentPositionInParameters(_selectedLidLocationToAdjust.Location, true);
                        // Reloads the saved lid position from the service and reformats it for
                        // display.
                        GetRobotLocationPositions(_selectedLidLocationToAdjust);
                        SelectedLocationAxisPositionLid[XIndex] = _selectedLidLocationToAdjust.XPositionMm.ToString("0.000");
                        SelectedLocationAxisPositionLid[YIndex] = _selectedLidLocationToAdjust.YPositionMm.ToString("0.000");
                        SelectedLocationAxisPositionLid[ZIndex] = _selectedLidLocationToAdjust.ZPositionMm.ToString("0.000");
                        Notify("SelectedLocationAxisPositionLid");
                        break;
                    case 'T':
                    case 'W':
                        // Selects the entry named by the parameter, for example "T2", before
                        // saving it.
                        ExecuteSelectChipLocation(sender);

                        // Captured before the save overwrites them, so a cancel can restore the
                        // previous values.
                        _previousParameterSavedLocSs = _selectedChipLocationToAdjust;
                        _previousParameterSavedValue = (_selectedChipLocationToAdjust.XPositionMm, _selectedChipLocationToAdjust.YPositionMm, _selectedChipLocationToAdjust.ZPositionMm);
                        //Save current position to selecteld location
                        _communicationService.SaveCurrentPositionInParameters(_selectedChipLocationToAdjust.Location, true);
                        
                        // The display is reloaded from the service, so it shows what was actually
                        // stored.
                        GetRobotLocationPositions(_selectedChipLocationToAdjust);
                        MoveAxisPosition[XIndex] = _selectedChipLocationToAdjust.XPositionMm.ToString();
                        MoveAxisPosition[YIndex] = _selectedChipLocationToAdjust.YPositionMm.ToString();
                        MoveAxisPosition[ZIndex] = _selectedChipLocationToAdjust.ZPositionMm.ToString();
                        SelectedLocationAxisPosition[XIndex] = _selectedChipLocationToAdjust.XPositionMm.ToString("0.000");
                        SelectedLocationAxisPosition[YIndex] = _selectedChipLocationToAdjust.YPositionMm.ToString("0.000");
                        SelectedLocationAxisPosition[ZIndex] = _selectedChipLocationToAdjust.ZPositionMm.ToString("0.000");

                        Notify("MoveAxisPosition");
                        Notify("SelectedLocationAxisPosition");

                        // Enables the single-step cancel for this save.
                        _canCancelParameterSave = true;
                        CancelParameterSave.RaiseCanExecuteChanged();
                        break;
                    default:
                        throw new ManagedException("Unknow parameter to save");
                }
                _informationBar.Enqueue("Parameter saved !");
            }
            catch (Exception ex)
            {
                _informationBar.Enqueue(ex.Message);
            }
        }

        private bool _canCancelParameterSave;

        /// <summary>
        /// Writes the captured values back to the previously saved location, then reloads the
        /// currently selected chip entry, which is the restored one as long as the selection has
        /// not changed since the save; afterwards cancel is disabled again.
        /// </summary>
        private void ExecuteCancelParameterSave()
        {
            try
            {
                // With no earlier save the captured location is null, and the resulting exception
                // is posted to the information bar.
                _communicationService.OverridePositionParameterValue(_previousParameterSavedValue, _previousParameterSavedLocSs.Location);
                GetRobotLocationPositions(_selectedChipLocationToAdjust);
                MoveAxisPosition[XIndex] = _selectedChipLocationToAdjust.XPositionMm.ToString();
                MoveAxisPosition[YIndex] = _selectedChipLocationToAdjust.YPositionMm.ToString();
                MoveAxisPosition[ZIndex] = _selectedChipLocationToAdjust.ZPositionMm.ToString();
                SelectedLocationAxisPosition[XIndex] = _selectedChipLocationToAdjust.XPositionMm.ToString("0.000");
                SelectedLocationAxisPosition[YIndex] = _selectedChipLocationToAdjust.YPositionMm.ToString("0.000");
                SelectedLocationAxisPosition[ZIndex] = _selectedChipLocationToAdjust.ZPositionMm.ToString("0.000");

                Notify("MoveAxisPosition");
                Notify("SelectedLocationAxisPosition");

                _canCancelParameterSave = false;
                CancelParameterSave.RaiseCanExecuteChanged();
                _informationBar.Enqueue("Saving canceled !");
            }
            catch (Exception ex)
            {
                _informationBar.Enqueue(ex.Message);
            }
        }
        #endregion

        #region CanExecute

        /// <summary>
        /// Both pinch commands are blocked while PinchMove runs.
        /// </summary>
        private bool CanExecuteOpenPinch()
        {
            return _isMainServiceActived && !_movePinchCdeInProgress;
        }

        private bool CanExecuteClosePinch()
        {
            return _isMainServiceActived && !_movePinchCdeInProgress;
        }

        /// <summary>
        /// Also raises change notifications for the three action properties, so they refresh every
        /// time the transfer commands are re-queried.
        /// </summary>
        private bool CanExecuteAbsoluteMove()
        {
            // These calls refresh indicators that depend on the wrapper flags.
            Notify("ActionMoveChipInProgress");
            Notify("ActionTcToWtInProgress");
            Notify("ActionWtToTcInProgress");
            return _isMainServiceActived && !_robotPropertyWrapper.AbsoluteMoveInProgress && !_robotPropertyWrapper.RelativeMoveInProgress;
        }

        private bool CanExecuteGoTo(object sender)
        {
            Notify("ActionMoveChipInProgress");
            Notify("ActionTcToWtInProgress");
            Notify("ActionWtToTcInProgress");
            return _isMainServiceActived && !_robotPropertyWrapper.AbsoluteMoveInProgress && !_robotPropertyWrapper.RelativeMoveInProgress;
        }

        /// <summary>
        /// One shared rule for axis, relative-move, grid and lid commands: a connected service and
        /// no absolute or relative move running.
        /// </summary>
        private bool CanExecuteAbsMoveOneAxis(object sender)
        {
            return _isMainServiceActived && !_robotPropertyWrapper.AbsoluteMoveInProgress && !_robotPropertyWrapper.RelativeMoveInProgress;
        }

        private bool CanExecuteRelativeMove()
        {
            return _isMainServiceActived && !_robotPropertyWrapper.AbsoluteMoveInProgress && !_robotPropertyWrapper.RelativeMoveInProgress;
        }

        /// <summary>
        /// Requires a connection and a pending save to undo.
        /// </summary>
        private bool CanExecuteCancelParameterSave()
        {
            return _isMainServiceActived && _canCancelParameterSave;
        }

        private bool CanExecuteOpenGridSelectChipTile()
        {
            return _isMainServiceActived && !_robotPropertyWrapper.AbsoluteMoveInProgress && !_robotPropertyWrapper.RelativeMoveInProgress;
        }

        /// <summary>
        /// Only thermocycler entries on the disabled thermocycler are refused, for example "T1"
        /// with TC1 disabled; working-area entries are always allowed, even without a connection.
        /// </summary>
        private bool CanExecuteSelectChip(object sender)
        {
            string sEnd = sender as string;
            char type = sEnd[0];
            int index = sEnd[1] - '0';

            if (type == 'T')
            {
                // Same half split as ExecuteSelectChipLocation: indices below 3 are TC1, the rest
                // TC2.
                if ((index < 3 && _disabledThermo == ThermoID.TC1)
                    || (index >= 3 && _disabledThermo == ThermoID.TC2))
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Besides answering, this clears the colours of the current lid selection each time the
        /// command is queried; only lids on the disabled thermocycler are refused.
        /// </summary>
        private bool CanExecuteSelectLid(object sender)
        {
            string sEnd = sender as string;
            char index = sEnd[0];

            //Update color item
            if (_selectedLidLocationToAdjust != null)
            {
                // These writes happen during every re-query of the command.
                _selectedLidLocationToAdjust.BackgroundColor = NotSelectedItemColor;
                _selectedLidLocationToAdjust.TextColor = NotSelectedItemTextColor;
            }

            if (index == '1')
            {
                if (_disabledThermo == ThermoID.TC1)
                {
                    return false;
                }
            }
            else if (index == '2' && _disabledThermo == ThermoID.TC2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refuses a lid whose thermocycler is disabled, otherwise applies the shared move rule;
        /// parsing matches the execute methods.
        /// </summary>
        private bool CanExecuteToggleOpenCloseLid(String lidSelected)
        {
            // A non-numeric parameter makes Convert.ToInt32 throw FormatException here.
            int? idx = Convert.ToInt32(lidSelected);
            if (idx != null)
            {
                if (idx == 1)
                {
                    if (_disabledThermo == ThermoID.TC1)
                    {
                        return false;
                    }
                }
                else if (idx == 2)
                {
                    if (_disabledThermo == ThermoID.TC2)
                    {
                        return false;
                    }
                }
            }

            return _isMainServiceActived && !_robotPropertyWrapper.AbsoluteMoveInProgress && !_robotPropertyWrapper.RelativeMoveInProgress;
        }

        /// <summary>
        /// A non-string parameter disables the command; thermocycler and lid saves on the disabled
        /// thermocycler are refused, for example "L2C" with TC2 disabled gives false. All remaining
        /// cases need a connection and no process in progress.
        /// </summary>
        private bool CanExecuteSavePositionParameter(object sender)
        {
            if (!(sender is string sParam))
            {
                return false;
            }

            char type = sParam[0];
            int idx = sParam[1] - '0';

            if (type == 'T')
            {
                if ((idx < 3 && _disabledThermo == ThermoID.TC1)
                    || (idx >= 3 && _disabledThermo == ThermoID.TC2))
                {
                    return false;
                }
            }
            else if (type == 'L')
            {
                // For 'L' the digit is the thermocycler number, 1 or 2, unlike 'T' where it is the
                // entry index.
                if ((idx == 1 && _disabledThermo == ThermoID.TC1)
                    || (idx == 2 && _disabledThermo == ThermoID.TC2))
                {
                    return false;
                }
            }

            // Saves are blocked during focus sequences, not during moves.
            return _isMainServiceActived && !_robotPropertyWrapper.ProcessInProgress;
        }
        #endregion
        #region connection

        /// <summary>
        /// Only the Running status counts as active; every other status disables the commands on
        /// their next re-query.
        /// </summary>
        private void OnMainServiceStatusChanged(System.ServiceProcess.ServiceControllerStatus status)
        {
            IsMainServiceActived = (status == System.ServiceProcess.ServiceControllerStatus.Running);
        }

        /// <summary>
        /// On connection the disabled thermocycler is read again and the panels, camera parameters
        /// and commands are refreshed; a disconnection only clears the active flag, so
        /// _disabledThermo keeps its last value.
        /// </summary>
        private void OnConnectionChanged(bool connected)
        {
            IsMainServiceActived = connected;
            if (connected)
            {
                // Read on every connection, since the selection, lid and transfer rules all depend
                // on it.
                _disabledThermo = _communicationService.GetDisabledThermocycler().CurrentDisabledThermocycler;
                TC1PannelEnabled = _disabledThermo != ThermoID.TC1;
                TC2PannelEnabled = _disabledThermo != ThermoID.TC2;
                // A disabled thermocycler's name is dimmed to 0.25 opacity; an enabled one stays
                // at 1.
                TC1NameOpacity = (_disabledThermo == ThermoID.TC1)?0.25f:1;
                TC2NameOpacity = (_disabledThermo == ThermoID.TC2)?0.25f:1;

                // LoadParameters calls RefreshScreen itself, so a connection refreshes the screen
                // twice.
                LoadParameters(_communicationService.CameraParameters);
                RefreshScreen();
            }
        }

        /// <summary>
        /// If the gripper holds a chip but no tile is recorded, A1/i1 is assumed as the tile on
        /// camera, and the tray reported by the service is taken as its source.
        /// </summary>
        public void UpdateChipInPinchState()
        {
            // Skipped while the service is inactive, and an existing TileOnCamera is never
            // overwritten.
            if (IsMainServiceActived)
            {
                ChipInPinchPoco chipInPinchState = _communicationService.GetChipInPinchState();

                if (chipInPinchState.ChipInPinchState)
                {
                    // Setting these wrapper properties raises its change event, so
                    // GetRobotWrapperProperties applies the seeded state.
                    if (_robotPropertyWrapper.TileOnCamera == null)
                    {
                        _robotPropertyWrapper.TileOnCamera = (RubyChamber.A1, RubyTileImage.i1);
                        _robotPropertyWrapper.ChipWALocation = chipInPinchState.WALocation;
                    }
                }
            }
        }

        #endregion
        #region update datas

        /// <summary>
        /// Loads the parameter set only when the service holds camera parameters, then re-queries
        /// the commands either way.
        /// </summary>
        private void LoadParameters(CameraParametersPoco param)
        {
            // The null check reads the service's property rather than the argument;
            // OnConnectionChanged passes that same property.
            if (_communicationService.CameraParameters != null)
            {
                CurrentOpticalParameterSet.LoadParameterSet(param);
            }
            // Runs even when no parameters were loaded, so command states still refresh.
            RefreshScreen();
        }

        /// <summary>
        /// Call when the view appears, so a chip picked up elsewhere is reflected before the
        /// commands are re-queried.
        /// </summary>
        public void ViewIsDisplayed()
        {
            UpdateChipInPinchState();
            RefreshScreen();
        }

        /// <summary>
        /// Re-reads the pinch state and re-queries every command; a failed read is dropped and the
        /// previous state kept.
        /// </summary>
        private void RefreshScreen()
        {
            try
            {
                // Communication errors here must not stop the command refresh below.
                SensorStatus = _communicationService.RobotGetPinchState();
            }
            catch
            {
                //silently drop any communication error
            }

            OpenPinch.RaiseCanExecuteChanged();
            ClosePinch.RaiseCanExecuteChanged();
            SavePositionParameter.RaiseCanExecuteChanged();
            SelectChipLocation.RaiseCanExecuteChanged();
            SelectLidLocation.RaiseCanExecuteChanged();
            ToggleOpenLid.RaiseCanExecuteChanged();
            ToggleCloseLid.RaiseCanExecuteChanged();
            RaiseRobotMoveCanExecuteChange();
        }

        #endregion

        /// <summary>
        /// Converts the 16-bit frame to an 8-bit indexed bitmap and turns it into a BitmapImage,
        /// disposing the bitmap in the process.
        /// </summary>
        private void UpdateDisplayImage(ImagePoco obj)
        {
            ImageReceived = DisplayImageOn8bpp(obj.CapturedImage.Image, obj.CapturedImage.Width, obj.CapturedImage.Height).GetBitmapImageAndDispose();
        }

        /// <summary>
        /// Treats data as 16-bit samples, two bytes per pixel, and keeps the high byte of each; the
        /// caller owns and must dispose the returned bitmap.
        /// </summary>
        public static Bitmap DisplayImageOn8bpp(byte[] data, int width, int height)
        {
            // One sample per pixel: width × height values.
            ushort[] intData = new ushort[width * height];

            // Copies raw bytes in machine byte order; data shorter than width × height × 2 leaves
            // the remaining pixels black, while longer data makes Buffer.BlockCopy throw
            // ArgumentException.
            Buffer.BlockCopy(data, 0, intData, 0, data.Length);

            int length = intData.Length;
            byte[] byteData = new byte[length];

            for (int i = 0; i < length; i++)
            {
                // Keeps the top 8 bits, for example 0x1234 (4660) becomes 0x12 (18).
                byteData[i] = (byte)(intData[i] >> 8);
            }
            // Equals width, since the buffer holds exactly width × height bytes.
            int imagewidth = byteData.Length / height;

            Bitmap imgResult = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            // The locked buffer's rows are Stride bytes apart, and Stride can exceed width because
            // GDI+ pads rows to four bytes, for example a width of 1001 gives a stride of 1004.
            BitmapData bmpData = imgResult.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, imgResult.PixelFormat);
            int stride = bmpData.Stride;
            long Scan0 = bmpData.Scan0.ToInt64();

            for (int i = 0; i < height; i++)
            {
                // Copies row i from offset i × width in the source into the scan line starting at
                // Scan0 + i × stride.
                Marshal.Copy(byteData, i * imagewidth, new IntPtr(Scan0 + (i * stride)), width);
            }
            imgResult.UnlockBits(bmpData);

            // The Palette getter returns a copy, so the grey ramp only takes effect when the copy
            // is assigned back below.
            var pal = imgResult.Palette;

            for (int i = 0; i < 256; i++)
            {
                pal.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
            }

            imgResult.Palette = pal;

            return imgResult;
        }

        #region implements CommonDataUserControlManager

        /// <summary>
        /// Polling runs only between subscribe and unsubscribe; each subscribe call attaches OnTick
        /// again, so two calls make every tick poll twice.
        /// </summary>
        internal void SubscribeToGlobalTimer()
        {
            _communicationService.GlobalTimer.Tick += OnTick;
        }

        /// <summary>
        /// Removes one OnTick attachment from the global timer.
        /// </summary>
        internal void UnsubscribeToGlobalTimer()
        {
            _communicationService.GlobalTimer.Tick -= OnTick;
        }

        #endregion
    }
}
