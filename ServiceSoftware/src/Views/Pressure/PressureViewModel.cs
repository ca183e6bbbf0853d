/*
 * Drives a WPF pressure page for a tank and two thermocyclers, exposing bindable values and
 * commands backed by ICommunicationService. Connection, main-service status and pressure events,
 * plus the global timer's Tick once SubscribeToGlobalTimer is called, pull fresh readings through
 * UpdatePressureData and RefreshPressuresValues into the notifying properties. Commands parse the
 * typed targets, check them against limits in _pressurePoco, send regulation, lid-lock, door, fan
 * and valve-calibration requests, then re-read the device state. While recording is on, OnTick
 * appends time-stamped samples to lists guarded by _lock and redraws a sliding chart window, and
 * ExecuteSave exports them as a semicolon-separated file. The thermocycler named by
 * _disabledThermo is skipped by the reads and commands.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media;
using CommonDataEnumTypes;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;
using LiveCharts;
using LiveCharts.Wpf;
using Microsoft.Win32;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Resources.Helpers;
using Utility;

namespace ServiceSoftware.Views.Pressure
{
    /// <summary>
    /// Per-thermocycler state lives in two-element arrays, and the code relies on (int)ThermoID
    /// mapping TC1 to index 0 and TC2 to index 1, since indexed code such as
    /// ExecuteLidLockThermocycler and the numbered properties must address the same slots. Dispose
    /// detaches the service events that the constructor attaches.
    /// </summary>
    internal class PressureViewModel : NotifierBase, IDisposable
    {
        /// <summary>
        /// Size of the visible chart window. Each series is pre-filled with this many zeros and
        /// OnTick overwrites slots 0 to DURATION_SIZE-1, so the pre-fill and the window size must
        /// stay equal.
        /// </summary>
        private static readonly int DURATION_SIZE = 30;

        private readonly ICommunicationService _communicationService;
        /// <summary>
        /// Cached connection flag read by most CanExecute predicates and by OnTick; it is written
        /// by both connection events and main-service status events.
        /// </summary>
        private bool _isMainServiceActived;
        private IInformationBar _informationBar;
        /// <summary>
        /// Limits and default targets fetched on a successful connection; it stays null until then,
        /// which the activation commands check before comparing against its maxima.
        /// </summary>
        private PressurePoco _pressurePoco;

        public IMenuAdapterHolder MenuAdapterHolder { get; }

        public IDelegateCommandLight ActivateRegulationTank { get; }
        public IDelegateCommandLight DesactivateRegulationTank { get; }
        public IDelegateCommandLight ActivateRegulationThermocycler1 { get; }
        public IDelegateCommandLight DesactivateRegulationThermocycler1 { get; }
        public IDelegateCommandLight ActivateRegulationThermocycler2 { get; }
        public IDelegateCommandLight DesactivateRegulationThermocycler2 { get; }
        public IDelegateCommandLight ToggleLidLockThermocycler1 => _toggleLidLockThermocyclerCde[0];
        public IDelegateCommandLight ToggleLidLockThermocycler2 => _toggleLidLockThermocyclerCde[1];
        public IDelegateCommandLight CopyValvesCalibrationsToBoard { get; }
        public IDelegateCommandLight CopyValvesCalibrationsToParameters { get; }
        public IDelegateCommandLight OpenDoor { get; }
        public IDelegateCommandLight SetGeneralFanState { get; }
        public IDelegateCommandLight Clear { get; }
        public IDelegateCommandLight Start { get; }
        public IDelegateCommandLight Stop { get; }
        public IDelegateCommandLight Save { get; }

        private System.Windows.Media.Color _savePressuresColor;
        /// <summary>
        /// Last known tank regulation state. DesactivateRegulationTank is enabled only while it is
        /// true, so it is written before UpdateRegulationTank raises CanExecuteChanged.
        /// </summary>
        private bool _regulationStateTank;

        /// <summary>
        /// Recording LED: green while recording, gray when stopped, orange while a save dialog
        /// interrupts an active recording.
        /// </summary>
        public System.Windows.Media.Color SavePressuresColor
        {
            get => _savePressuresColor;
            set
            {
                if (_savePressuresColor == value)
                    return;

                _savePressuresColor = value;
                Notify(nameof(SavePressuresColor));
            }
        }

        public bool IsMainServiceActived
        {
            get => _isMainServiceActived;
            set
            {
                if (_isMainServiceActived == value)
                    return;

                _isMainServiceActived = value;
                Notify(nameof(IsMainServiceActived));
            }
        }

        private System.Windows.Media.Color _regulationLedColorTank;
        public System.Windows.Media.Color RegulationLedColorTank
        {
            get => _regulationLedColorTank;
            set
            {
                if (_regulationLedColorTank == value)
                    return;

                _regulationLedColorTank = value;
                Notify(nameof(RegulationLedColorTank));
            }
        }

        private string _targetPressureTank;
        public string TargetPressureTank
        {
            get => _targetPressureTank;
            set
            {
                if (_targetPressureTank == value)
                    return;

                _targetPressureTank = value;
                Notify(nameof(TargetPressureTank));
            }
        }

        private float _currentPressureTank;
        private DateTime? _startDate;
        public float CurrentPressureTank
        {
            get => _currentPressureTank;
            set
            {
                if (_currentPressureTank == value)
                    return;

                _currentPressureTank = value;
                Notify(nameof(CurrentPressureTank));
            }
        }

        /// <summary>
        /// Target fields hold the raw text typed by the user; they are parsed only when a
        /// regulation command runs, so invalid text is accepted here and rejected later.
        /// </summary>
        private readonly string[] _targetPressureThermocycler = new string[2];
        private readonly string[] _targetSlopeThermocycler = new string[2];
        private readonly float[] _currentPressureThermocycler = new float[2];
        private readonly System.Windows.Media.Color[] _regulationLedColorThermocycler = new System.Windows.Media.Color[2];
        private readonly bool[] _regulationStateThermocycler = new bool[2];
        private readonly bool[] _lidLockThermocycler = new bool[2];
        /// <summary>
        /// True while a lid-lock command runs or while the electrovalve state reads back as null;
        /// it disables the toggle command and makes LidLockThermocycler1/2 ignore writes.
        /// </summary>
        private readonly bool[] _lidLockThermocyclerCdeInProgress = new bool[2];

        /// <summary>
        /// Calibration as held on the board, shown next to the stored parameter copy below; both
        /// sets are filled by UpdateValveCalibrationDisplay.
        /// </summary>
        private readonly float[] _pressureValvesADCSlopeBoard = new float[2];
        private readonly float[] _pressureValvesADCOffsetBoard = new float[2];
        private readonly ushort[] _pressureValvesDACBoard = new ushort[2];

        private readonly float[] _pressureValvesADCSlopeParameter = new float[2];
        private readonly float[] _pressureValvesADCOffsetParameter = new float[2];
        private readonly ushort[] _pressureValvesDACParameter = new ushort[2];

        /// <summary>
        /// Lid sensor states from GetLidLockStatuses, refreshed on each tick and mirrored into the
        /// lock and unlock LED colours.
        /// </summary>
        private readonly LidLockStatus[] _lidLockStatus = new LidLockStatus[2];
        private readonly LidUnlockStatus[] _lidUnlockStatus = new LidUnlockStatus[2];

        private readonly System.Windows.Media.Color[] _lidLockColor = new System.Windows.Media.Color[2];
        private readonly System.Windows.Media.Color[] _lidUnlockColor = new System.Windows.Media.Color[2];

        /// <summary>
        /// Panel enable flag and name opacity per thermocycler, set on connection from
        /// _disabledThermo; both start enabled and fully opaque.
        /// </summary>
        private List<bool> _thermoPannelEnabled = new List<bool> { true, true };
        private List<float> _thermoNameOpacity = new List<float> { 1f, 1f };

        /// <summary>
        /// Seconds taken by the last lid movement, converted from the milliseconds returned by
        /// GetLidLockDuration.
        /// </summary>
        private List<float> _lidLockMovementDuration = new List<float> { 0f, 0f };

        /// <summary>
        /// Kept as an array so code indexed by (int)ThermoID can raise CanExecuteChanged on the
        /// matching toggle command.
        /// </summary>
        private readonly IDelegateCommandLight[] _toggleLidLockThermocyclerCde = new IDelegateCommandLight[2];

        public System.Windows.Media.Color RegulationLedColorThermocycler1
        {
            get => _regulationLedColorThermocycler[0];
            set
            {
                if (_regulationLedColorThermocycler[0] == value)
                    return;

                _regulationLedColorThermocycler[0] = value;
                Notify(nameof(RegulationLedColorThermocycler1));
            }
        }

        public string TargetPressureThermocycler1
        {
            get => _targetPressureThermocycler[0];
            set
            {
                if (_targetPressureThermocycler[0] == value)
                    return;

                _targetPressureThermocycler[0] = value;
                Notify(nameof(TargetPressureThermocycler1));
            }
        }

        public string TargetSlopeThermocycler1
        {
            get => _targetSlopeThermocycler[0];
            set
            {
                if (_targetSlopeThermocycler[0] == value)
                    return;

                _targetSlopeThermocycler[0] = value;
                Notify(nameof(TargetSlopeThermocycler1));
            }
        }

        public float CurrentPressureThermocycler1
        {
            get => _currentPressureThermocycler[0];
            set
            {
                if (_currentPressureThermocycler[0] == value)
                    return;

                _currentPressureThermocycler[0] = value;
                Notify(nameof(CurrentPressureThermocycler1));
            }
        }

        public bool LidLockThermocycler1
        {
            get => _lidLockThermocycler[0];
            set
            {
                // Writes are dropped while a lid command is in progress, so neither a UI toggle
                // nor a refresh changes the shown state until RefreshPressuresValues clears the
                // flag first.
                if (_lidLockThermocycler[0] == value || _lidLockThermocyclerCdeInProgress[0])
                    return;

                _lidLockThermocycler[0] = value;
                Notify(nameof(LidLockThermocycler1));
            }
        }

        /// <summary>
        /// The calibration setters notify unconditionally, unlike the other properties, so every
        /// display refresh raises a change even for an equal value.
        /// </summary>
        public float PressureValvesADCSlopeBoard1
        {
            get => _pressureValvesADCSlopeBoard[0];
            set
            {
                _pressureValvesADCSlopeBoard[0] = value;
                Notify(nameof(PressureValvesADCSlopeBoard1));
            }
        }

        public float PressureValvesADCSlopeBoard2
        {
            get => _pressureValvesADCSlopeBoard[1];
            set
            {
                _pressureValvesADCSlopeBoard[1] = value;
                Notify(nameof(PressureValvesADCSlopeBoard2));
            }
        }

        public float PressureValvesADCOffsetBoard1
        {
            get => _pressureValvesADCOffsetBoard[0];
            set
            {
                _pressureValvesADCOffsetBoard[0] = value;
                Notify(nameof(PressureValvesADCOffsetBoard1));
            }
        }

        public float PressureValvesADCOffsetBoard2
        {
            get => _pressureValvesADCOffsetBoard[1];
            set
            {
                _pressureValvesADCOffsetBoard[1] = value;
                Notify(nameof(PressureValvesADCOffsetBoard2));
            }
        }

        public ushort PressureValvesDACBoard1
        {
            get => _pressureValvesDACBoard[0];
            set
            {
                _pressureValvesDACBoard[0] = value;
                Notify(nameof(PressureValvesDACBoard1));
            }
        }

        public ushort PressureValvesDACBoard2
        {
            get => _pressureValvesDACBoard[1];
            set
            {
                _pressureValvesDACBoard[1] = value;
                Notify(nameof(PressureValvesDACBoard2));
            }
        }

        public float PressureValvesADCSlopeParameter1
        {
            get => _pressureValvesADCSlopeParameter[0];
            set
            {
                _pressureValvesADCSlopeParameter[0] = value;
                Notify(nameof(PressureValvesADCSlopeParameter1));
            }
        }

        public float PressureValvesADCSlopeParameter2
        {
            get => _pressureValvesADCSlopeParameter[1];
            set
            {
                _pressureValvesADCSlopeParameter[1] = value;
                Notify(nameof(PressureValvesADCSlopeParameter2));
            }
        }

        public float PressureValvesADCOffsetParameter1
        {
            get => _pressureValvesADCOffsetParameter[0];
            set
            {
                _pressureValvesADCOffsetParameter[0] = value;
                Notify(nameof(PressureValvesADCOffsetParameter1));
            }
        }

        public float PressureValvesADCOffsetParameter2
        {
            get => _pressureValvesADCOffsetParameter[1];
            set
            {
                _pressureValvesADCOffsetParameter[1] = value;
                Notify(nameof(PressureValvesADCOffsetParameter2));
            }
        }

        public ushort PressureValvesDACParameter1
        {
            get => _pressureValvesDACParameter[0];
            set
            {
                _pressureValvesDACParameter[0] = value;
                Notify(nameof(PressureValvesDACParameter1));
            }
        }

        public ushort PressureValvesDACParameter2
        {
            get => _pressureValvesDACParameter[1];
            set
            {
                _pressureValvesDACParameter[1] = value;
                Notify(nameof(PressureValvesDACParameter2));
            }
        }

        public System.Windows.Media.Color RegulationLedColorThermocycler2
        {
            get => _regulationLedColorThermocycler[1];
            set
            {
                if (_regulationLedColorThermocycler[1] == value)
                    return;

                _regulationLedColorThermocycler[1] = value;
                Notify(nameof(RegulationLedColorThermocycler2));
            }
        }

        public string TargetPressureThermocycler2
        {
            get => _targetPressureThermocycler[1];
            set
            {
                if (_targetPressureThermocycler[1] == value)
                    return;

                _targetPressureThermocycler[1] = value;
                Notify(nameof(TargetPressureThermocycler2));
            }
        }

        public string TargetSlopeThermocycler2
        {
            get => _targetSlopeThermocycler[1];
            set
            {
                if (_targetSlopeThermocycler[1] == value)
                    return;

                _targetSlopeThermocycler[1] = value;
                Notify(nameof(TargetSlopeThermocycler2));
            }
        }

        public float CurrentPressureThermocycler2
        {
            get => _currentPressureThermocycler[1];
            set
            {
                if (_currentPressureThermocycler[1] == value)
                    return;

                _currentPressureThermocycler[1] = value;
                Notify(nameof(CurrentPressureThermocycler2));
            }
        }

        public bool LidLockThermocycler2
        {
            get => _lidLockThermocycler[1];
            set
            {
                // Same in-progress guard as LidLockThermocycler1, on slot 1.
                if (_lidLockThermocycler[1] == value || _lidLockThermocyclerCdeInProgress[1])
                    return;

                _lidLockThermocycler[1] = value;
                Notify(nameof(LidLockThermocycler2));
            }
        }

        public CommonDataEnumTypes.LidLockStatus LidLockStatusTC1
        {
            get => _lidLockStatus[0];
            set
            {
                if (_lidLockStatus[0] == value)
                    return;

                _lidLockStatus[0] = value;
                Notify(nameof(LidLockStatusTC1));
            }
        }

        public CommonDataEnumTypes.LidLockStatus LidLockStatusTC2
        {
            get => _lidLockStatus[1];
            set
            {
                if (_lidLockStatus[1] == value)
                    return;

                _lidLockStatus[1] = value;
                Notify(nameof(LidLockStatusTC2));
            }
        }

        public CommonDataEnumTypes.LidUnlockStatus LidUnlockStatusTC1
        {
            get => _lidUnlockStatus[0];
            set
            {
                if (_lidUnlockStatus[0] == value)
                    return;

                _lidUnlockStatus[0] = value;
                Notify(nameof(LidUnlockStatusTC1));
            }
        }

        public CommonDataEnumTypes.LidUnlockStatus LidUnlockStatusTC2
        {
            get => _lidUnlockStatus[1];
            set
            {
                if (_lidUnlockStatus[1] == value)
                    return;

                _lidUnlockStatus[1] = value;
                Notify(nameof(LidUnlockStatusTC2));
            }
        }

        public System.Windows.Media.Color LidLockTC1Color
        {
            get => _lidLockColor[0];
            set
            {
                if (_lidLockColor[0] == value)
                    return;

                _lidLockColor[0] = value;
                Notify(nameof(LidLockTC1Color));
            }
        }

        public System.Windows.Media.Color LidUnlockTC1Color
        {
            get => _lidUnlockColor[0];
            set
            {
                if (_lidUnlockColor[0] == value)
                    return;

                _lidUnlockColor[0] = value;
                Notify(nameof(LidUnlockTC1Color));
            }
        }

        public System.Windows.Media.Color LidLockTC2Color
        {
            get => _lidLockColor[1];
            set
            {
                if (_lidLockColor[1] == value)
                    return;

                _lidLockColor[1] = value;
                Notify(nameof(LidLockTC2Color));
            }
        }

        public System.Windows.Media.Color LidUnlockTC2Color
        {
            get => _lidUnlockColor[1];
            set
            {
                if (_lidUnlockColor[1] == value)
                    return;

                _lidUnlockColor[1] = value;
                Notify(nameof(LidUnlockTC2Color));
            }
        }

        /// <summary>
        /// Three line series in the order Tank, TC 1, TC 2. OnTick writes series n from
        /// _pressurePoints[n], so this order must match those keys.
        /// </summary>
        public SeriesCollection SeriesPressure { get; set; }
        /// <summary>
        /// Time labels for the visible window, rebuilt as HH:mm:ss strings on every chart redraw,
        /// one per visible sample.
        /// </summary>
        public List<string> SeriesDuration { get; set; }

        /// <summary>
        /// Recorded sample times. _pressurePoints keys 0, 1 and 2 hold tank, TC1 and TC2 values,
        /// and all four lists grow together so index i describes one sample.
        /// </summary>
        private readonly List<DateTime> _datePoints = new List<DateTime>();
        private readonly Dictionary<int, List<float>> _pressurePoints = new Dictionary<int, List<float>>();
        /// <summary>
        /// Guards the recording lists and the chart values across the timer tick, Clear and Save.
        /// </summary>
        private readonly object _lock = new object();

        private System.Windows.Media.Color _doorStateLedColor;
        public System.Windows.Media.Color DoorStateLedColor
        {
            get => _doorStateLedColor;
            set
            {
                if (_doorStateLedColor == value)
                    return;

                _doorStateLedColor = value;
                Notify(nameof(DoorStateLedColor));
            }
        }

        /// <summary>
        /// OnConnectionChanged sets the flag of the disabled thermocycler to false and the other to
        /// true.
        /// </summary>
        public bool TC1PannelEnabled
        {
            get => _thermoPannelEnabled[0];
            set
            {
                if (_thermoPannelEnabled[0] == value)
                    return;

                _thermoPannelEnabled[0] = value;
                Notify(nameof(TC1PannelEnabled));
            }
        }

        public bool TC2PannelEnabled
        {
            get => _thermoPannelEnabled[1];
            set
            {
                if (_thermoPannelEnabled[1] == value)
                    return;

                _thermoPannelEnabled[1] = value;
                Notify(nameof(TC2PannelEnabled));
            }
        }

        public float TC1NameOpacity
        {
            get => _thermoNameOpacity[0];
            set
            {
                if (_thermoNameOpacity[0] == value)
                    return;

                _thermoNameOpacity[0] = value;
                Notify(nameof(TC1NameOpacity));
            }
        }

        public float TC2NameOpacity
        {
            get => _thermoNameOpacity[1];
            set
            {
                if (_thermoNameOpacity[1] == value)
                    return;

                _thermoNameOpacity[1] = value;
                Notify(nameof(TC2NameOpacity));
            }
        }

        public float TC1LidLockMovementDuration
        {
            get => _lidLockMovementDuration[0];
            set
            {
                if (_lidLockMovementDuration[0] == value)
                    return;

                _lidLockMovementDuration[0] = value;
                Notify(nameof(TC1LidLockMovementDuration));
            }
        }

        public float TC2LidLockMovementDuration
        {
            get => _lidLockMovementDuration[1];
            set
            {
                if (_lidLockMovementDuration[1] == value)
                    return;

                _lidLockMovementDuration[1] = value;
                Notify(nameof(TC2LidLockMovementDuration));
            }
        }

        /// <summary>
        /// Recording switch toggled by Start and Stop. ExecuteSave clears it temporarily while its
        /// dialog is open, and the timer subscription methods read it.
        /// </summary>
        private bool _savePressures;

        /// <summary>
        /// Builds the commands, the chart and the sample lists, then syncs once with the current
        /// connection state before subscribing, so the first load happens even if no
        /// ConnectionChanged event follows.
        /// </summary>
        public PressureViewModel(ICommunicationService communicationService, IInformationBar informationBar,
            IMenuAdapterHolder menuAdapterHolder)
        {
            _communicationService = communicationService;
            _informationBar = informationBar;
            MenuAdapterHolder = menuAdapterHolder;

            // Tank activation asks the service for its state on each query, whereas most other
            // predicates read the cached _isMainServiceActived flag.
            ActivateRegulationTank = new DelegateCommandLight(ExecuteActivateRegulationTank,
                                                                () => _communicationService.IsMainServiceActive());
            DesactivateRegulationTank = new DelegateCommandLight(ExecuteDesactivateRegulationTank,
                CanExecuteDesactivateRegulationTank);

            ActivateRegulationThermocycler1 = new DelegateCommandLight(ExecuteActivateRegulationThermocycler1,
                CanExecuteActivateRegulationThermocycler1);
            DesactivateRegulationThermocycler1 = new DelegateCommandLight(ExecuteDesactivateRegulationThermocycler1,
                CanExecuteDesactivateRegulationThermocycler1);

            ActivateRegulationThermocycler2 = new DelegateCommandLight(ExecuteActivateRegulationThermocycler2,
                CanExecuteActivateRegulationThermocycler2);
            DesactivateRegulationThermocycler2 = new DelegateCommandLight(ExecuteDesactivateRegulationThermocycler2,
                CanExecuteDesactivateRegulationThermocycler2);

            _toggleLidLockThermocyclerCde[0] = new DelegateCommandLight(ExecuteLidLockThermocycler1, CanExecuteLidLockThermocycler1);
            _toggleLidLockThermocyclerCde[1] = new DelegateCommandLight(ExecuteLidLockThermocycler2, CanExecuteLidLockThermocycler2);

            // The copy commands take a one-character parameter, "0" for TC1 and "1" for TC2, which
            // both the Execute and CanExecute methods decode.
            CopyValvesCalibrationsToBoard = new DelegateCommandLight<string>(ExecuteCopyValvesCalibrationsToBoard, CanExecuteCopyValvesCalibrations);
            CopyValvesCalibrationsToParameters = new DelegateCommandLight<string>(ExecuteCopyValvesCalibrationsToParameters, CanExecuteCopyValvesCalibrations);
            OpenDoor = new DelegateCommandLight(ExecuteOpenDoor, CanExecuteOpenDoor);
            SetGeneralFanState = new DelegateCommandLight<string>(ExecuteSetGeneralFanActivation,
                                                                _ => _communicationService.IsMainServiceActive());
            Clear = new DelegateCommandLight(ExecuteClear);
            Start = new DelegateCommandLight(ExecuteStart);
            Stop = new DelegateCommandLight(ExecuteStop);
            Save = new DelegateCommandLight(ExecuteSave);

            // Each series starts with DURATION_SIZE zeros so OnTick can assign values by index
            // without growing the collection.
            SeriesPressure = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "Tank",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1
                },
                new LineSeries
                {
                    Title = "TC 1",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1
                },
                new LineSeries
                {
                    Title = "TC 2",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1
                }
            };
            SeriesDuration = new List<string>();
            // Keys 0, 1 and 2 follow the series order in SeriesPressure.
            _pressurePoints[0] = new List<float>();
            _pressurePoints[1] = new List<float>();
            _pressurePoints[2] = new List<float>();

            // Applies the present connection state once; the subscriptions below handle later
            // changes.
            OnConnectionChanged(_communicationService.IsMainServiceActive());
            _communicationService.ConnectionChanged += OnConnectionChanged;
            _communicationService.MainServiceStatusChanged += OnMainServiceStatusChanged;
            _communicationService.PressureChanged += OnPressureChanged;
        }

        /// <summary>
        /// Detaches the three service events attached in the constructor; the global timer Tick is
        /// managed by UnsubscribeToGlobalTimer.
        /// </summary>
        public void Dispose()
        {
            _communicationService.ConnectionChanged -= OnConnectionChanged;
            _communicationService.MainServiceStatusChanged -= OnMainServiceStatusChanged;
            _communicationService.PressureChanged -= OnPressureChanged;
        }

        /// <summary>
        /// Returns a new ChartValues with DURATION_SIZE zeros; used at construction and by
        /// ExecuteClear to reset each series.
        /// </summary>
        private static ChartValues<int> CreateChartValues()
        {
            var chartValues = new ChartValues<int>();

            for (var i = 0; i < DURATION_SIZE; i++)
                chartValues.Add(0);

            return chartValues;
        }

        /// <summary>
        /// Polls the device on each global timer tick: regulation states, tank pressure, door,
        /// internal temperature, then each enabled thermocycler's pressure and lid sensors. Each
        /// thermocycler sits in its own try so a failure on one still lets the other and the
        /// recording run, and the outer catch swallows anything else so later ticks keep running.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            if (!_isMainServiceActived)
                return;

            try
            {
                UpdatePressureData();

                CurrentPressureTank = _communicationService.ReadPressureTank();

                UpdateDoorProperties(_communicationService.GetDoorProperties());
                _communicationService.GetInOutTemperatures();
                CurrentInternalTemperature = _communicationService.ReadInternalTemperature();

                // Manage TC1 if active
                try
                {
                    // A disabled thermocycler is not polled, so its current pressure keeps its
                    // last value (0 if never read) and that value is still recorded below.
                    if (_disabledThermo != ThermoID.TC1)
                    {
                        CurrentPressureThermocycler1 = _communicationService.ReadPressureThermocycler(ThermoID.TC1);
                        LidLockUnlockPoco lidlocPoco = _communicationService.GetLidLockStatuses(ThermoID.TC1);
                        LidLockStatusTC1 = lidlocPoco.LockStatus;
                        LidUnlockStatusTC1 = lidlocPoco.UnlockStatus;
                        // The lock LED is green only for Locked and the unlock LED only for
                        // Unlocked; every other status shows gray.
                        LidLockTC1Color = LidLockStatusTC1 == LidLockStatus.Locked ? System.Windows.Media.Colors.Green : System.Windows.Media.Colors.Gray;
                        LidUnlockTC1Color = LidUnlockStatusTC1 == LidUnlockStatus.Unlocked ? System.Windows.Media.Colors.Green : System.Windows.Media.Colors.Gray;
                    }
                }
                catch { }

                // Manage TC2 if active
                try
                {
                    if (_disabledThermo != ThermoID.TC2)
                    {
                        CurrentPressureThermocycler2 = _communicationService.ReadPressureThermocycler(ThermoID.TC2);
                        LidLockUnlockPoco lidlocPoco = _communicationService.GetLidLockStatuses(ThermoID.TC2);
                        LidLockStatusTC2 = lidlocPoco.LockStatus;
                        LidUnlockStatusTC2 = lidlocPoco.UnlockStatus;
                        LidLockTC2Color = LidLockStatusTC2 == LidLockStatus.Locked ? System.Windows.Media.Colors.Green : System.Windows.Media.Colors.Gray;
                        LidUnlockTC2Color = LidUnlockStatusTC2 == LidUnlockStatus.Unlocked ? System.Windows.Media.Colors.Green : System.Windows.Media.Colors.Gray;
                    }
                }
                catch { }

                // A sample is stored only when at least one pressure moved by more than 0.01 since
                // the previous sample. With no previous sample each comparison is against 0, so
                // readings of 0, 0 and 0.005 record nothing, while a tank at 850.0 records a first
                // point.
                if (_savePressures)
                {
                    lock (_lock)
                    {
                        // _startDate marks the first tick with recording on and is cleared again
                        // by ExecuteClear.
                        if (_startDate == null)
                            _startDate = DateTime.Now;

                        var count = _datePoints.Count;
                        // Index count-1 is the latest sample in each list, valid because every
                        // pressure list has the same length as _datePoints.
                        var lastTank = count > 0 ? _pressurePoints[0][count - 1] : 0f;
                        var lastTC1 = count > 0 ? _pressurePoints[1][count - 1] : 0f;
                        var lastTC2 = count > 0 ? _pressurePoints[2][count - 1] : 0f;

                        if (Math.Abs(CurrentPressureTank - lastTank) > 0.01
                            || Math.Abs(CurrentPressureThermocycler1 - lastTC1) > 0.01
                            || Math.Abs(CurrentPressureThermocycler2 - lastTC2) > 0.01)
                        {
                            var date = DateTime.Now;
                            _datePoints.Add(date);
                            _pressurePoints[0].Add(CurrentPressureTank);
                            _pressurePoints[1].Add(CurrentPressureThermocycler1);
                            _pressurePoints[2].Add(CurrentPressureThermocycler2);

                            // Avoid paint useless points
                            if (!UpdateGraphics)
                                return;

                            // Reached only when UpdateGraphics is true; otherwise the sample above
                            // is kept and the chart is left as is. After the increment count
                            // equals the new list length, and the window starts DURATION_SIZE
                            // samples before it: with 35 samples start is 5 and indices 5..34 fill
                            // chart slots 0..29, while with 3 samples start is 0 and only slots
                            // 0..2 are overwritten, the rest keeping their previous values.
                            count++;

                            var start = count - DURATION_SIZE;
                            if (start < 0)
                                start = 0;

                            // Labels are rebuilt from scratch on each redraw so they line up with
                            // the slots written below.
                            SeriesDuration.Clear();
                            for (var i = start; i < count; i++)
                            {
                                SeriesDuration.Add(_datePoints[i].ToString("HH:mm:ss"));
                                // The chart receives the pressure truncated to int, so 850.9 plots
                                // as 850, while the lists keep the float value that Save exports.
                                for (var series = 0; series < 3; series++)
                                    SeriesPressure[series].ActualValues[i - start] = (int)_pressurePoints[series][i];
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Only Running counts as active; any other ServiceControllerStatus, pending states
        /// included, clears the flag.
        /// </summary>
        private void OnMainServiceStatusChanged(ServiceControllerStatus status)
        {
            IsMainServiceActived = status == ServiceControllerStatus.Running;
        }

        /// <summary>
        /// The payload is not used; the handler re-queries the service through
        /// RefreshPressuresValues.
        /// </summary>
        private void OnPressureChanged(PressurePoco pressurePoco)
        {
            RefreshPressuresValues();
        }

        /// <summary>
        /// On connect, reads which thermocycler is disabled, greys its panel, refreshes live
        /// values, then loads default targets, calibration and the door state. On disconnect only
        /// the flag changes and _disabledThermo keeps its last value. Both paths end by raising
        /// CanExecuteChanged so the buttons re-evaluate against the new flag and disabled
        /// thermocycler.
        /// </summary>
        private void OnConnectionChanged(bool connected)
        {
            IsMainServiceActived = connected;

            if (connected)
            {
                // Set before the refresh and the default loading below, since both skip the
                // thermocycler it names.
                _disabledThermo = _communicationService.GetDisabledThermocycler().CurrentDisabledThermocycler;
                TC1PannelEnabled = _disabledThermo != ThermoID.TC1;
                TC2PannelEnabled = _disabledThermo != ThermoID.TC2;
                // A disabled thermocycler's name is dimmed to 0.25 opacity; an enabled one stays
                // at 1.
                TC1NameOpacity = _disabledThermo == ThermoID.TC1 ? .25f : 1f;
                TC2NameOpacity = _disabledThermo == ThermoID.TC2 ? .25f : 1f;

                // Kept outside the try below because it handles its own exceptions.
                RefreshPressuresValues();
                try
                {
                    // Both thermocyclers receive the same default pressure and slope. A failure
                    // anywhere in this block silently skips the remaining steps, leaving the
                    // fields already set in place.
                    _pressurePoco = _communicationService.PressureProperties;
                    TargetPressureTank = _pressurePoco.DefaultPressureTank.ToString();
                    if (_disabledThermo != ThermoID.TC1)
                    {
                        TargetPressureThermocycler1 = _pressurePoco.DefaultPressureThermocycler.ToString();
                        TargetSlopeThermocycler1 = _pressurePoco.DefaultSlopeThermocycler.ToString();
                    }
                    if (_disabledThermo != ThermoID.TC2)
                    {
                        TargetPressureThermocycler2 = _pressurePoco.DefaultPressureThermocycler.ToString();
                        TargetSlopeThermocycler2 = _pressurePoco.DefaultSlopeThermocycler.ToString();
                    }

                    UpdateValveCalibrationDisplay();

                    UpdateDoorProperties(_communicationService.GetDoorProperties());
                }
                catch { }
            }

            // The fan, Clear, Start, Stop and Save commands are not refreshed here.
            ActivateRegulationTank.RaiseCanExecuteChanged();
            DesactivateRegulationTank.RaiseCanExecuteChanged();
            ActivateRegulationThermocycler1.RaiseCanExecuteChanged();
            DesactivateRegulationThermocycler1.RaiseCanExecuteChanged();
            ActivateRegulationThermocycler2.RaiseCanExecuteChanged();
            DesactivateRegulationThermocycler2.RaiseCanExecuteChanged();
            _toggleLidLockThermocyclerCde[0].RaiseCanExecuteChanged();
            _toggleLidLockThermocyclerCde[1].RaiseCanExecuteChanged();
            CopyValvesCalibrationsToBoard.RaiseCanExecuteChanged();
            CopyValvesCalibrationsToParameters.RaiseCanExecuteChanged();
            OpenDoor.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The door LED is green only for Locked; every other DoorStatus shows gray.
        /// </summary>
        private void UpdateDoorProperties(DoorPoco doorPoco)
        {
            DoorStateLedColor = doorPoco.DoorStatus == DoorStatus.Locked
                ? System.Windows.Media.Colors.Green
                : System.Windows.Media.Colors.Gray; 
        }

        /// <summary>
        /// Reads the regulation state of the tank and each enabled thermocycler and updates LEDs
        /// and command enablement. GetPressures is called before the state queries, the same order
        /// used after a regulation command.
        /// </summary>
        private void UpdatePressureData()
        {
            _communicationService.GetPressures();

            _regulationStateTank = _communicationService.IsTankInPressureRegulation();
            UpdateRegulationTank(_regulationStateTank, _communicationService.IsTankInPressureRegulationRegulated());

            if(_disabledThermo != ThermoID.TC1)
            {
                // The state is stored before UpdateRegulationThermocycler so the CanExecute
                // predicates it triggers see the new value.
                _regulationStateThermocycler[0] = _communicationService.IsThermoPressureInRegulation(ThermoID.TC1);
                UpdateRegulationThermocycler(ThermoID.TC1, _regulationStateThermocycler[0], _communicationService.IsThermoPressureInRegulationRegulated(ThermoID.TC1),
                                            _communicationService.ReadThermoPressureError(ThermoID.TC1));
            }

            if (_disabledThermo != ThermoID.TC2)
            {
                _regulationStateThermocycler[1] = _communicationService.IsThermoPressureInRegulation(ThermoID.TC2);
                UpdateRegulationThermocycler(ThermoID.TC2, _regulationStateThermocycler[1], _communicationService.IsThermoPressureInRegulationRegulated(ThermoID.TC2),
                                            _communicationService.ReadThermoPressureError(ThermoID.TC2));
            }
        }

        /// <summary>
        /// Refreshes regulation data and each enabled thermocycler's lid state. A null electrovalve
        /// reading keeps the toggle disabled, while a real value clears the in-progress flag before
        /// UpdateLidLockThermocycler, since the property setter ignores writes while the flag is
        /// set. Exceptions are reported through ExceptionListener, each thermocycler separately so
        /// one failure does not hide the other. When disconnected both lid states are set to false,
        /// which the setter drops for a thermocycler whose flag is still set.
        /// </summary>
        private void RefreshPressuresValues()
        {
            if (IsMainServiceActived)
            {
                try
                {
                    UpdatePressureData();

                    try
                    {
                        if (_disabledThermo != ThermoID.TC1)
                        {
                            var lidLock = _communicationService.GetElectrovalveThermocycler(ThermoID.TC1);
                            if (lidLock != null)
                            {
                                _lidLockThermocyclerCdeInProgress[0] = false;
                                _toggleLidLockThermocyclerCde[0].RaiseCanExecuteChanged();
                                UpdateLidLockThermocycler(ThermoID.TC1, lidLock.Value);
                            }
                            else
                            {
                                _lidLockThermocyclerCdeInProgress[0] = true;
                                _toggleLidLockThermocyclerCde[0].RaiseCanExecuteChanged();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionListener.ManageException(ex, nameof(RefreshPressuresValues));
                    }

                    try
                    {
                        if (_disabledThermo != ThermoID.TC2)
                        {
                            var lidLock = _communicationService.GetElectrovalveThermocycler(ThermoID.TC2);
                            if (lidLock != null)
                            {
                                _lidLockThermocyclerCdeInProgress[1] = false;
                                _toggleLidLockThermocyclerCde[1].RaiseCanExecuteChanged();
                                UpdateLidLockThermocycler(ThermoID.TC2, lidLock.Value);
                            }
                            else
                            {
                                _lidLockThermocyclerCdeInProgress[1] = true;
                                _toggleLidLockThermocyclerCde[1].RaiseCanExecuteChanged();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionListener.ManageException(ex, nameof(RefreshPressuresValues));
                    }
                }
                catch (Exception ex)
                {
                    ExceptionListener.ManageException(ex, nameof(RefreshPressuresValues));
                }
            }
            else
            {
                UpdateLidLockThermocycler(ThermoID.TC1, false);
                UpdateLidLockThermocycler(ThermoID.TC2, false);
                
            }
        }

        /// <summary>
        /// Lets the view request a refresh when it becomes visible.
        /// </summary>
        public void ViewIsDisplayed()
        {
            RefreshPressuresValues();
        }

        /// <summary>
        /// Parses the tank target as an unsigned 16-bit value and rejects text that fails to parse.
        /// A target above MaxPressureTank shows a warning and sends nothing; with a maximum of
        /// 1000, "1000" is sent and "1001" is refused.
        /// </summary>
        private void ExecuteActivateRegulationTank()
        {
            if (!Conversions.TryParseStrToUshort(_targetPressureTank, out var pressure))
            {
                _informationBar.Enqueue("Format is incorrect");
                return;
            }

            // As for the thermocyclers, the limit is always checked, also when the tank is already
            // regulating. _pressurePoco is only set on a successful connection.
            if (_pressurePoco == null)
            {
                _informationBar.Enqueue("Pressure properties are not available");
                return;
            }

            if (pressure > _pressurePoco.MaxPressureTank)
            {
                new CustomMessageBox("Warning", $"Target pressure {_targetPressureTank} mbar is too high!" +
                    $"{Environment.NewLine}Maximum is {_pressurePoco.MaxPressureTank} mbar.",
                    nameof(ExecuteActivateRegulationTank), MessageButtons.Ok, MessageType.Warning).ShowDialog();
                return;
            }

            ExecuteRegulationTank(true, pressure);
        }

        /// <summary>
        /// Deactivation sends a pressure of 0 together with the off flag.
        /// </summary>
        private void ExecuteDesactivateRegulationTank()
        {
            ExecuteRegulationTank(false, 0);
        }

        /// <summary>
        /// Sends the tank setpoint, then re-reads the regulation state so the LED and button
        /// enablement follow the device rather than the request.
        /// </summary>
        private void ExecuteRegulationTank(bool isActivate, ushort pressure)
        {
            // Write information activated in console software
            System.Diagnostics.Trace.TraceInformation($"Activate regulation tank: {isActivate}");

            _communicationService.SetRegulationTank(isActivate, pressure);

            _communicationService.GetPressures();

            _regulationStateTank = _communicationService.IsTankInPressureRegulation();
            UpdateRegulationTank(_regulationStateTank, _communicationService.IsTankInPressureRegulationRegulated());
        }

        private void ExecuteOpenDoor()
        {
            _communicationService.OpenDoor();
        }

        /// <summary>
        /// "1" switches the fan on; any other value, null included, switches it off.
        /// </summary>
        private void ExecuteSetGeneralFanActivation(string activation)
        {
            var activate = activation == "1";
            _communicationService.SetGeneralFanActivation(activate);
        }

        /// <summary>
        /// Opening the door needs only the cached connection flag.
        /// </summary>
        private bool CanExecuteOpenDoor()
        {
            return _isMainServiceActived;
        }

        private bool CanExecuteActivateRegulationThermocycler1()
        {
            return _isMainServiceActived && _disabledThermo != ThermoID.TC1;
        }

        private bool CanExecuteActivateRegulationThermocycler2()
        {
            return _isMainServiceActived && _disabledThermo != ThermoID.TC2;
        }

        /// <summary>
        /// Offered only while connected and the tank is known to be regulating.
        /// </summary>
        private bool CanExecuteDesactivateRegulationTank()
        {
            return _isMainServiceActived && _regulationStateTank;
        }

        private void ExecuteActivateRegulationThermocycler1()
        {
            ExecuteActivateRegulationThermocycler(ThermoID.TC1, true);
        }

        private void ExecuteDesactivateRegulationThermocycler1()
        {
            ExecuteStopRegulationThermocycler(ThermoID.TC1);
        }

        private void ExecuteActivateRegulationThermocycler2()
        {
            ExecuteActivateRegulationThermocycler(ThermoID.TC2, true);
        }

        private void ExecuteDesactivateRegulationThermocycler2()
        {
            ExecuteStopRegulationThermocycler(ThermoID.TC2);
        }

        /// <summary>
        /// Shared activation path for both thermocyclers: parses the typed pressure and slope at
        /// slot (int)thermo, checks the pressure against MaxPressureThermocycler, then sends the
        /// command. The single &amp; runs both parses even when the first fails, and one message
        /// covers either bad field.
        /// </summary>
        private void ExecuteActivateRegulationThermocycler(ThermoID thermo, bool isActivated)
        {
            // Checked first so nothing, not even the format message, is shown for the disabled
            // thermocycler.
            if (thermo == _disabledThermo) return;

            if (!(Conversions.TryParseStrToUshort(_targetPressureThermocycler[(int)thermo], out var pressure) &
                  Conversions.TryParseStrToFloat(_targetSlopeThermocycler[(int)thermo], out var slope)))
            {
                _informationBar.Enqueue("Format is incorrect");
                return;
            }

            // The maximum is always enforced, also when the thermocycler is already regulating.
            if (_pressurePoco == null)
            {
                _informationBar.Enqueue("Pressure properties are not available");
                return;
            }

            // A value equal to the maximum is accepted; only a larger one triggers the warning and
            // stops the command.
            if (pressure > _pressurePoco.MaxPressureThermocycler)
            {
                new CustomMessageBox("Warning", $"Target pressure {_targetPressureThermocycler[(int)thermo]} mbar is too high!" +
                    $"{Environment.NewLine}Maximum is {_pressurePoco.MaxPressureThermocycler} mbar.",
                    nameof(ExecuteActivateRegulationThermocycler), MessageButtons.Ok, MessageType.Warning).ShowDialog();
                return;
            }

            ExecuteRegulationThermocycler(thermo, isActivated, pressure, slope);
        }

        /// <summary>
        /// Sends the setpoint and re-reads all regulation states; the disabled check repeats the
        /// caller's so this method never addresses the disabled thermocycler on its own.
        /// </summary>
        private void ExecuteRegulationThermocycler(ThermoID thermo, bool isActivated, ushort pressure, float slope)
        {
            if (thermo == _disabledThermo) return;

            // Write information activated in console software
            System.Diagnostics.Trace.TraceInformation($"Activate regulation Thermocycler {thermo}: {isActivated}");

            _communicationService.SetRegulationThermocycler(thermo, isActivated, pressure, slope);
            UpdatePressureData();
        }

        /// <summary>
        /// Stopping uses a separate service call rather than an off flag, so no target text needs
        /// parsing.
        /// </summary>
        private void ExecuteStopRegulationThermocycler(ThermoID thermo)
        {
            if (thermo == _disabledThermo) return;

            // Write information activated in console software
            System.Diagnostics.Trace.TraceInformation($"Stop regulation Thermocycler {thermo}");

            _communicationService.StopRegulationThermocycler(thermo);
            UpdatePressureData();
        }

        /// <summary>
        /// Needs a connection, an active regulation on that thermocycler, and the thermocycler not
        /// being disabled.
        /// </summary>
        private bool CanExecuteDesactivateRegulationThermocycler1()
        {
            return _isMainServiceActived && _regulationStateThermocycler[0] && _disabledThermo != ThermoID.TC1;
        }

        private bool CanExecuteDesactivateRegulationThermocycler2()
        {
            return _isMainServiceActived && _regulationStateThermocycler[1] && _disabledThermo != ThermoID.TC2;            
        }

        /// <summary>
        /// Runs on a worker thread started by ExecuteLidLockThermocycler1/2. Marks the command in
        /// progress and disables its button, sends a non-blocking lid command, then polls the
        /// status every 200 ms until it leaves CmdInProgress. The movement duration is read even on
        /// failure, a non-success status is logged and thrown, and the finally block refreshes
        /// state, which re-enables the button only if the electrovalve state can be read.
        /// </summary>
        private void ExecuteLidLockThermocycler(ThermoID thermo, bool lidLockValue)
        {
            if (thermo == _disabledThermo) return;

            // Permit only one call at start. So disable button.
            var lockMode = false;
            _lidLockThermocyclerCdeInProgress[(int)thermo] = true;
            _toggleLidLockThermocyclerCde[(int)thermo].RaiseCanExecuteChanged();
            System.Diagnostics.Trace.TraceInformation($"UserAction - Electrovalve thermocycler {thermo}, request : {lidLockValue}");
            try
            {
                // The non-blocking call returns a command status at once; if it is still in
                // progress, that status object is handed back to CheckPressureCmdStatus on each
                // poll.
                var roboticCmdPoco = _communicationService.ThermocyclerLidLock(thermo, lidLockValue, CallingMode.Nonblocking);

                // Wait end of the lid lock
                if (roboticCmdPoco.StatusCmd == RoboticStatusCmd.CmdInProgress)
                {
                    do
                    {
                        Task.Delay(200).Wait();
                        roboticCmdPoco = _communicationService.CheckPressureCmdStatus(roboticCmdPoco);

                        lockMode = roboticCmdPoco.StatusCmd != RoboticStatusCmd.CmdInProgress;
                    } while (!lockMode);
                }

                // Update lid lock movement duration 
                switch (thermo)
                {
                    // The duration arrives in milliseconds; 1500 becomes 1.5 seconds.
                    case ThermoID.TC1: TC1LidLockMovementDuration = _communicationService.GetLidLockDuration(thermo) / 1000f; break;
                    case ThermoID.TC2: TC2LidLockMovementDuration = _communicationService.GetLidLockDuration(thermo) / 1000f; break;
                }

                if (roboticCmdPoco.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
                {
                    string errorMessage = $"UserAction error - Lid lock thermocycler {thermo}, {nameof(ExecuteLidLockThermocycler)} " +
                        $"error code : {roboticCmdPoco.StatusCmd}{Environment.NewLine}{roboticCmdPoco.ErrorMessage}";
                    System.Diagnostics.Trace.TraceInformation(errorMessage);
                    // The throw leaves the task faulted, which the continuation in
                    // ExecuteLidLockThermocycler1/2 reports.
                    throw new Exception(errorMessage);
                }
            }
            finally
            {
                // Runs on success and failure alike, so the in-progress flag is re-evaluated and
                // the shown lid state follows the device.
                RefreshPressuresValues();
            }
        }

        /// <summary>
        /// Runs the lid command off the calling thread with the current toggle value as the
        /// request; the continuation runs only on fault and reports the exception while holding a
        /// lock on _communicationService.
        /// </summary>
        private void ExecuteLidLockThermocycler1()
        {
            Task.Run(() => ExecuteLidLockThermocycler(ThermoID.TC1, LidLockThermocycler1))
                .ContinueWith(t =>
                {
                    lock (_communicationService)
                        ExceptionListener.ManageException(t, nameof(ExecuteLidLockThermocycler1));
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Same as ExecuteLidLockThermocycler1, for TC2 and the LidLockThermocycler2 value.
        /// </summary>
        private void ExecuteLidLockThermocycler2()
        {
            Task.Run(() => ExecuteLidLockThermocycler(ThermoID.TC2, LidLockThermocycler2))
                .ContinueWith(t =>
                {
                    lock (_communicationService)
                        ExceptionListener.ManageException(t, nameof(ExecuteLidLockThermocycler2));
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Reads board and parameter calibration for each enabled thermocycler. Each has its own
        /// try, so a failed read leaves that thermocycler's displayed values unchanged without
        /// affecting the other.
        /// </summary>
        private void UpdateValveCalibrationDisplay()
        {
            // Thermocycler 1 values
            try
            {
                if (_disabledThermo != ThermoID.TC1)
                {
                    var pressureValvesPoco = _communicationService.GetPressureValveConfiguration(ThermoID.TC1);
                    // Display values
                    PressureValvesADCSlopeBoard1 = pressureValvesPoco.PressureValvesADCSlopeBoard;
                    PressureValvesADCOffsetBoard1 = pressureValvesPoco.PressureValvesADCOffsetBoard;
                    PressureValvesDACBoard1 = pressureValvesPoco.PressureValvesDACBoard;
                    PressureValvesADCSlopeParameter1 = pressureValvesPoco.PressureValvesADCSlopeParameter;
                    PressureValvesADCOffsetParameter1 = pressureValvesPoco.PressureValvesADCOffsetParameter;
                    PressureValvesDACParameter1 = pressureValvesPoco.PressureValvesDACParameter;
                }
            }
            catch { }

            // Thermocycler 2 values
            try
            {
                if (_disabledThermo != ThermoID.TC2)
                {
                    var pressureValvesPoco = _communicationService.GetPressureValveConfiguration(ThermoID.TC2);
                    // Display values
                    PressureValvesADCSlopeBoard2 = pressureValvesPoco.PressureValvesADCSlopeBoard;
                    PressureValvesADCOffsetBoard2 = pressureValvesPoco.PressureValvesADCOffsetBoard;
                    PressureValvesDACBoard2 = pressureValvesPoco.PressureValvesDACBoard;
                    PressureValvesADCSlopeParameter2 = pressureValvesPoco.PressureValvesADCSlopeParameter;
                    PressureValvesADCOffsetParameter2 = pressureValvesPoco.PressureValvesADCOffsetParameter;
                    PressureValvesDACParameter2 = pressureValvesPoco.PressureValvesDACParameter;
                }
            }
            catch { }
        }

        /// <summary>
        /// Maps the parameter character to an index by subtracting '0', so "0" selects TC1 and "1"
        /// selects TC2. If the index names the disabled thermocycler, nothing is copied and the
        /// display is not refreshed. Any other single character copies nothing but still refreshes,
        /// and null, empty or longer text also only refreshes the display.
        /// </summary>
        private void ExecuteCopyValvesCalibrationsToBoard(string thermo)
        {
            try
            {
                if (!String.IsNullOrEmpty(thermo) && thermo.Length == 1)
                {
                    var thermoID = Convert.ToInt32(thermo[0]) - Convert.ToInt32('0');
                    // The cast to int? makes a null _disabledThermo never match, so both
                    // thermocyclers stay allowed when none is disabled.
                    if (thermoID == (int?)_disabledThermo)
                        return;

                    if (thermoID == 0)
                    {
                        _communicationService.CopyPressureValveConfigurationToBoard(ThermoID.TC1);
                    }
                    else if (thermoID == 1)
                    {
                        _communicationService.CopyPressureValveConfigurationToBoard(ThermoID.TC2);
                    }
                }

                // Refresh display
                UpdateValveCalibrationDisplay();
            }
            catch (Exception ex)
            {
                ExceptionListener.ManageException(ex, nameof(ExecuteCopyValvesCalibrationsToBoard));
            }
        }

        /// <summary>
        /// Same parameter handling as ExecuteCopyValvesCalibrationsToBoard, calling
        /// CopyPressureValveConfigurationToParameters instead.
        /// </summary>
        private void ExecuteCopyValvesCalibrationsToParameters(string thermo)
        {
            try
            {
                if (!String.IsNullOrEmpty(thermo) && thermo.Length == 1)
                {
                    var thermoID = Convert.ToInt32(thermo[0]) - Convert.ToInt32('0');
                    if (thermoID == (int?)_disabledThermo)
                        return;

                    if (thermoID == 0)
                    {
                        _communicationService.CopyPressureValveConfigurationToParameters(ThermoID.TC1);
                    }
                    else if (thermoID == 1)
                    {
                        _communicationService.CopyPressureValveConfigurationToParameters(ThermoID.TC2);
                    }
                }

                // Refresh display
                UpdateValveCalibrationDisplay();
            }
            catch (Exception ex)
            {
                ExceptionListener.ManageException(ex, nameof(ExecuteCopyValvesCalibrationsToParameters));
            }
        }

        /// <summary>
        /// Enables a copy button unless its digit names the disabled thermocycler; the connection
        /// state is not part of this check.
        /// </summary>
        private bool CanExecuteCopyValvesCalibrations(string thermo)
        {
            var thermoID = Convert.ToInt32(thermo[0]) - Convert.ToInt32('0');
            return thermoID != (int?)_disabledThermo;
        }

        /// <summary>
        /// The lid toggle needs a connection, an enabled thermocycler and no lid command in
        /// progress.
        /// </summary>
        private bool CanExecuteLidLockThermocycler1()
        {
            return _isMainServiceActived && _disabledThermo != ThermoID.TC1
                   && _lidLockThermocyclerCdeInProgress[0] == false;
        }

        private bool CanExecuteLidLockThermocycler2()
        {
            return _isMainServiceActived && _disabledThermo != ThermoID.TC2
                   && _lidLockThermocyclerCdeInProgress[1] == false;
        }

        /// <summary>
        /// Empties the recorded samples and resets every chart series to DURATION_SIZE zeros under
        /// _lock, so a tick cannot add a point between the two steps. Recording stays on or off as
        /// it was.
        /// </summary>
        private void ExecuteClear()
        {
            lock (_lock)
            {
                _datePoints.Clear();
                foreach (var pressurePoint in _pressurePoints)
                    pressurePoint.Value.Clear();

                foreach (var series in SeriesPressure)
                    series.Values = CreateChartValues();
            }

            _startDate = null;
            _informationBar.Enqueue("Pressure recording is cleared.");
        }

        /// <summary>
        /// Start and Stop return early when already in the requested state, so repeated clicks post
        /// no duplicate message.
        /// </summary>
        private void ExecuteStart()
        {
            if (_savePressures)
                return;

            _savePressures = true;
            SavePressuresColor = System.Windows.Media.Colors.Green;
            _informationBar.Enqueue("Pressure recording is started.");
        }

        private void ExecuteStop()
        {
            if (!_savePressures)
                return;

            _savePressures = false;
            SavePressuresColor = System.Windows.Media.Colors.Gray;
            _informationBar.Enqueue("Pressure recording is stopped.");
        }

        /// <summary>
        /// Pauses recording while the save dialog is open so no sample is added during the export,
        /// writes a header and one line per sample under _lock, then restores the previous
        /// recording state whether the file was written, the write failed or the dialog was
        /// cancelled.
        /// </summary>
        private void ExecuteSave()
        {
            // The proposed name has minute resolution, so two saves within the same minute suggest
            // the same name.
            var filename = $"Pressures_{DateTime.Now:yyyy_MM_dd_HH_mm}.csv";
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "Comma-separated values file (*.csv)|*.csv",
                FileName = filename
            };

            // Remembered so the exact previous recording state is restored after the dialog.
            var saved = _savePressures;
            _savePressures = false;
            SavePressuresColor = saved ? System.Windows.Media.Colors.Orange : System.Windows.Media.Colors.Gray;

            if (saveFileDialog.ShowDialog() == true)
            {
                // A file that cannot be written (open in another program, read-only folder) is
                // reported, and the recording state below is still restored.
                try
                {
                    lock (_lock)
                    {
                        var lines = new List<string> { "Time;Tank pressure (mbar);TC1 pressure (mbar);TC2 pressure (mbar)" };
                        
                        for (var i = 0; i < _datePoints.Count; i++)
                        {
                            // Each line holds the time in the current culture's long-time pattern,
                            // then one value per _pressurePoints entry formatted with one decimal,
                            // each followed by ';'; 850.94 is written as 850.9.
                            var line = $"{_datePoints[i]:T};";
                            foreach (var series in _pressurePoints)
                                line += $"{series.Value[i].ToString("0.0")};";

                            lines.Add(line);
                        }

                        // File.WriteAllLines overwrites an existing file of that name;
                        // Encoding.UTF8 writes a byte-order mark.
                        System.IO.File.WriteAllLines(saveFileDialog.FileName, lines, Encoding.UTF8);
                    }

                    _informationBar.Enqueue("Pressure recording is saved in\n" + filename + ".");
                }
                catch (Exception ex)
                {
                    ExceptionListener.ManageException(ex, nameof(ExecuteSave));
                }
            }

            // Reached after a cancelled dialog or a failed write too, since the exception is
            // caught above.
            _savePressures = saved;
            SavePressuresColor = saved ? System.Windows.Media.Colors.Green : System.Windows.Media.Colors.Gray;
        }

        /// <summary>
        /// LED rule: gray when regulation is off, orange when on but not yet regulated, green when
        /// on and regulated; isActivate true with isRegulated false gives orange.
        /// </summary>
        private void UpdateRegulationTank(bool isActivate, bool isRegulated)
        {
            ActivateRegulationTank.RaiseCanExecuteChanged();
            DesactivateRegulationTank.RaiseCanExecuteChanged();
            RegulationLedColorTank = isActivate ? isRegulated ? System.Windows.Media.Colors.Green : System.Windows.Media.Colors.Orange : System.Windows.Media.Colors.Gray;
        }

        /// <summary>
        /// Same LED rule as the tank, with red taking precedence whenever the thermocycler reports
        /// an error, even when regulation is off.
        /// </summary>
        private void UpdateRegulationThermocycler(ThermoID thermo, bool isActivate, bool isRegulated, bool isInError)
        {
            if (thermo == _disabledThermo) return;

            if (thermo == ThermoID.TC1)
            {
                ActivateRegulationThermocycler1.RaiseCanExecuteChanged();
                DesactivateRegulationThermocycler1.RaiseCanExecuteChanged();
                RegulationLedColorThermocycler1 = isInError ? System.Windows.Media.Colors.Red
                    : isActivate ? isRegulated ? System.Windows.Media.Colors.Green : System.Windows.Media.Colors.Orange 
                    : System.Windows.Media.Colors.Gray;
            }
            else
            {
                ActivateRegulationThermocycler2.RaiseCanExecuteChanged();
                DesactivateRegulationThermocycler2.RaiseCanExecuteChanged();
                RegulationLedColorThermocycler2 = isInError ? System.Windows.Media.Colors.Red
                    : isActivate ? isRegulated ? System.Windows.Media.Colors.Green : System.Windows.Media.Colors.Orange
                    : System.Windows.Media.Colors.Gray;
            }
        }

        /// <summary>
        /// Any value other than TC1 goes to TC2. Writes go through the properties, so they are
        /// ignored while that thermocycler's lid command is in progress.
        /// </summary>
        private void UpdateLidLockThermocycler(ThermoID thermo, bool isLock)
        {
            if (thermo == ThermoID.TC1)
            {
                LidLockThermocycler1 = isLock;
            }
            else
            {
                LidLockThermocycler2 = isLock;
            }
        }

        /// <summary>
        /// Attaches OnTick to the shared timer unless recording is on. With recording on,
        /// UnsubscribeToGlobalTimer also leaves the handler attached, so sampling continues while
        /// the view is hidden and a later subscribe does not add a second handler.
        /// </summary>
        internal void SubscribeToGlobalTimer()
        {
            if (!_savePressures)
                _communicationService.GlobalTimer.Tick += OnTick;
        }

        internal void UnsubscribeToGlobalTimer()
        {
            if (!_savePressures)
                _communicationService.GlobalTimer.Tick -= OnTick;
        }

        /// <summary>
        /// Internal temperature, read on each tick.
        /// </summary>
        private float _currentInternalTemperature;
        public float CurrentInternalTemperature
        {
            get => _currentInternalTemperature;
            set
            {
                if (_currentInternalTemperature == value)
                    return;

                _currentInternalTemperature = value;
                Notify(nameof(CurrentInternalTemperature));
            }
        }

        /// <summary>
        /// Thermocycler reported as disabled by the service on connection; null means both are in
        /// use.
        /// </summary>
        private ThermoID? _disabledThermo;

        /// <summary>
        /// When false, OnTick still stores samples but skips the chart redraw.
        /// </summary>
        public bool UpdateGraphics;

    }
}
