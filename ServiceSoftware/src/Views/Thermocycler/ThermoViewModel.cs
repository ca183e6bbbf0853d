/*
 * Backs a service screen for two thermocyclers, TC1 and TC2, by polling a communication service,
 * turning its readings into bindable temperatures, statuses, colours and chart series, and turning
 * user commands into device requests. Almost every two-element array and TC1/TC2 property pair
 * uses index 0 for TC1 and 1 for TC2, and the [thermo, plate, sensor] arrays hold the per-sensor
 * values. The constructor builds the commands, charts and recording lists, applies the current
 * connection state, then subscribes to three service events that Dispose removes again. OnTick,
 * attached through SubscribeToGlobalTimer, refreshes every reading and, while recording is on,
 * appends one sample to parallel lists that ExecuteClear empties and ExecuteSave exports as CSV,
 * all three under _lock. _disabledThermo, read on each connection, makes most commands and the
 * per-thermocycler polling skip the thermocycler the service reports as disabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;

using CommonData.Managers.XMLParser;

using CommunicationPocos;
using Utility;

using CommonDataEnumTypes;

using CommonException;


using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;

using LiveCharts;
using LiveCharts.Wpf;

using ServiceSoftware.Interfaces;
using ServiceSoftware.Resources.Helpers;

namespace ServiceSoftware.Views.Thermocycler
{
    /// <summary>
    /// Holds both thermocyclers side by side rather than one instance per thermocycler, so most
    /// members come in TC1/TC2 pairs backed by the same array at index 0 or 1. IDisposable only
    /// detaches the connection, main service and robotic events hooked in the constructor; the
    /// timer tick handler is attached and detached separately through SubscribeToGlobalTimer and
    /// UnsubscribeToGlobalTimer.
    /// </summary>
    internal class ThermoViewModel : NotifierBase, IDisposable
    {
        /// <summary>
        /// This is the number of points shown on each chart, and also the size of every chart value
        /// list.
        /// </summary>
        private static readonly int DURATION_SIZE = 30;

        /// <summary>
        /// thermo index: 0 for TC1, 1 for TC2
        /// heating plate id: 0 for HP1, 1 for HP2, 2 for HP3
        /// sensor index: 0 for S1, 1 for S2
        /// </summary>
        private readonly float[,,] _temperatures = new float[2,3,2];
        /// <summary>
        /// Uses the same [thermo, plate, sensor] indexing as _temperatures.
        /// UpdateOffsetsTemperature fills it from the device, the Offset properties let the user
        /// edit it, and ExecuteSaveOffsetsTemperature and ExportOffsetsTemperature send the six
        /// slots of one thermocycler back in HP1 S1 to HP3 S2 order.
        /// </summary>
        private readonly float[,,] _offsetsTemperatures = new float[2,3,2];
        /// <summary>
        /// Filled by the Status properties from the PID readings on each tick.
        /// CanExecuteStopPeltierRegulation reads it directly by index, so a change here affects
        /// Stop availability only after the next RaiseCanExecuteChanged, which OnTick issues at the
        /// end of every successful tick.
        /// </summary>
        private readonly PeltierStatus[,,] _peltierStatus = new PeltierStatus[2,3,2];
        /// <summary>
        /// Derived from _peltierStatus through GetColorFromStatus and never set on its own, except
        /// through the ColorStatus setters, which the Status setters call.
        /// </summary>
        private readonly Color[,,] _peletierStatusColor = new Color[2,3,2];

        /// <summary>
        /// One entry per recorded TC1 sample. Item1 is the wall-clock time used for chart labels
        /// and Item2 is the elapsed time in tenths of a second written to the CSV Time column.
        /// Entry i here belongs with entry i of _pressurePointsTC1, of each _thermocyclingPointsTC1
        /// list and of each _heatinPlatePwmTC1 list.
        /// </summary>
        private readonly List<(DateTime, uint)> _datePointsTC1 = new List<(DateTime, uint)>();
        private readonly List<(DateTime, uint)> _datePointsTC2 = new List<(DateTime, uint)>();
        /// <summary>
        /// Item1 is the measured pressure and Item2 the pressure setpoint read in the same tick.
        /// ExecuteSave writes Item2 before Item1, matching its header, and the chart draws only
        /// Item1.
        /// </summary>
        private readonly List<(float, uint)> _pressurePointsTC1 = new List<(float, uint)>();
        /// <summary>
        /// Keys 0 to 5 are the six sensors in HP1 S1, HP1 S2, HP2 S1, HP2 S2, HP3 S1, HP3 S2 order,
        /// and key 6 is the heatsink. Each tuple is (measured temperature, setpoint). ExecuteSave
        /// and OnTick loop over keys 0 to Count - 1 by index, so the keys must stay contiguous from
        /// 0.
        /// </summary>
        private readonly Dictionary<int, List<(float, float)>> _thermocyclingPointsTC1 = new Dictionary<int, List<(float, float)>>();
        /// <summary>
        /// Keys 0 to 5 only, one PWM value per sensor in the same order as _thermocyclingPointsTC1.
        /// There is no key 6, which is why ExecuteSave writes a PWM column only for id &lt; 6.
        /// </summary>
        private readonly Dictionary<int, List<ushort>> _heatinPlatePwmTC1 = new Dictionary<int, List<ushort>>();
        /// <summary>
        /// The TC2 counterparts of the three TC1 recording collections above, with the same keys,
        /// tuple layout and equal-length rule.
        /// </summary>
        private readonly List<(float, uint)> _pressurePointsTC2 = new List<(float, uint)>();
        private readonly Dictionary<int, List<(float, float)>> _thermocyclingPointsTC2 = new Dictionary<int, List<(float, float)>>();
        private readonly Dictionary<int, List<ushort>> _heatinPlatePwmTC2 = new Dictionary<int, List<ushort>>();

        /// <summary>
        /// Guards the recording lists, the start dates and the chart values. OnTick appends,
        /// ExecuteClear empties and ExecuteSave reads them, and holding this lock keeps every list
        /// the same length while another of those methods runs.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The tab index, 0 for TC1 and 1 for TC2. The Clear, Start, Stop and Save methods compare
        /// it with (int?)_disabledThermo, which is null when no thermocycler is disabled, so the
        /// comparison is then false and nothing is skipped.
        /// </summary>
        private int _selectedIndex;

        private readonly ICommunicationService _communicationService;
        private readonly IInformationBar _informationBar;

        /// <summary>
        /// Set by OnConnectionChanged and OnMainServiceStatusChanged. While false, OnTick returns
        /// at once, RefreshEVValues shows both locks released and UpdateOffsetsTemperature does
        /// nothing.
        /// </summary>
        private bool _isMainServiceActived;

        /// <summary>
        /// Colours shown for the fuse indicators, recomputed by GetColorFromThermalFuse whenever
        /// the matching bool below changes.
        /// </summary>
        private Color _thermalFuseStatusColorTC1;
        private Color _thermalFuseStatusColorTC2;
        private bool _thermalFuseStatusTC1;
        private bool _thermalFuseStatusTC2;

        /// <summary>
        /// Gray while not recording, Green while recording and Orange while the save dialog pauses
        /// an active recording.
        /// </summary>
        private Color _saveThermocyclingColorTC1;
        private Color _saveThermocyclingColorTC2;
        /// <summary>
        /// Recording flags. OnTick reads them under _lock to decide whether to append a sample, and
        /// SubscribeToGlobalTimer and UnsubscribeToGlobalTimer read them to decide whether to touch
        /// the tick handler.
        /// </summary>
        private bool _saveThermocyclingTC1;
        private bool _saveThermocyclingTC2;

        /// <summary>
        /// Null until the first recorded sample after a Start or a Clear; OnTick then sets it, and
        /// every stored duration is measured from it. ExecuteStop does not reset it, so a Stop
        /// followed by Start continues from the same origin.
        /// </summary>
        private DateTime? _startDateTC1;
        private DateTime? _startDateTC2;

        /// <summary>
        /// One FileInfo per thermocycler for each program slot. The constructor fills every slot
        /// with a non-existent path, so later code can read Exists without a null check.
        /// </summary>
        private readonly FileInfo[] _xmlFilePartition = new FileInfo[2];
        private readonly FileInfo[] _xmlFileThermocycleHP1 = new FileInfo[2];
        private readonly FileInfo[] _xmlFileThermocycleHP2 = new FileInfo[2];
        private readonly FileInfo[] _xmlFileThermocycleHP3 = new FileInfo[2];
        private readonly FileInfo[] _xmlFileRelease = new FileInfo[2];

        private FanStatus _fanStatusTC1;
        private FanStatus _fanStatusTC2;

        private LidStatus _thermocycler1LidStatus;
        private LidStatus _thermocycler2LidStatus;

        /// <summary>
        /// Latest pressure and heatsink readings per thermocycler. OnTick compares them with the
        /// last stored sample to decide whether to record.
        /// </summary>
        private readonly float[] _currentPressureThermocycler = new float[2];
        private readonly float[] _currentHeatSinkTemperatureThermocycler = new float[2];
        /// <summary>
        /// Set by OnRoboticChanged: Gray while the cycle status is Stopped and Green otherwise.
        /// </summary>
        private readonly Color[] _ledColorThermocycler = new Color[2];

        private readonly FileInfo[] _xmlFiles = new FileInfo[10];

        /// <summary>
        /// Null means both thermocyclers are usable. It is read from the service only when a
        /// connection comes up, and the commands cast it to int? to compare with tab, fan or lid
        /// numbers.
        /// </summary>
        private ThermoID? _disabledThermo;

        /// <summary>
        /// Updated only by OnRoboticChanged. Launch needs Stopped and Stop needs any other status.
        /// </summary>
        private readonly ThermocyclingStatus[] _thermocyclingStatus = new ThermocyclingStatus[2];

        /// <summary>
        /// True between SubscribeToGlobalTimer and UnsubscribeToGlobalTimer. When false, OnTick
        /// still records samples but skips writing chart values.
        /// </summary>
        private bool _updateGraphics;

        /// <summary>
        /// Null until the first successful lid-status read; the LidStatuses setter keeps the last
        /// non-null array.
        /// </summary>
        private LidStatus[] _lidsStatus;

        /// <summary>
        /// File names shown for the selected programs of TC1; each is set by the matching XMLFile
        /// setter once a file is accepted.
        /// </summary>
        private string _xmlNamePartition1;
        private string _xmlNameThermocycle11;
        private string _xmlNameThermocycle12;
        private string _xmlNameThermocycle13;
        private string _xmlNameRelease1;

        private string _xmlNamePartition2;
        private string _xmlNameThermocycle21;
        private string _xmlNameThermocycle22;
        private string _xmlNameThermocycle23;
        private string _xmlNameRelease2;

        /// <summary>
        /// The lock state bound to each toggle. It is written by RefreshEVValues from the valve
        /// state and read by ExecuteLidLockThermocycler1 and 2 as the value to send.
        /// </summary>
        private readonly bool[] _lidLockThermocycler = new bool[2];
        /// <summary>
        /// True while a lock command runs or while the valve state cannot be read. It disables the
        /// toggle and makes the LidLockThermocycler setters ignore writes.
        /// </summary>
        private readonly bool[] _lidLockThermocyclerCdeInProgress = new bool[2];
        private readonly LidLockStatus[] _lidLockStatus = new LidLockStatus[2];
        private readonly LidUnlockStatus[] _lidUnlockStatus = new LidUnlockStatus[2];
        /// <summary>
        /// Kept in an array so ExecuteLidLockThermocycler and RefreshEVValues can pick the toggle
        /// of a thermocycler with (int)thermo.
        /// </summary>
        private readonly IDelegateCommandLight[] _toggleLidLockThermocyclerCde = new IDelegateCommandLight[2];

        /// <summary>
        /// Each collection holds exactly three entries, one per heating plate. OnTick replaces them
        /// by index, so the collection instance normally stays the same.
        /// </summary>
        private ObservableCollection<ushort> _currentStepsCountTC1;
        private ObservableCollection<ushort> _currentStepsCountTC2;
        private ObservableCollection<ushort> _totalStepsCountTC1;
        private ObservableCollection<ushort> _totalStepsCountTC2;

        /// <summary>
        /// Twelve setpoint texts, six per thermocycler, at index 6 * thermo + pid - 1. An entry
        /// stays null until the user types a value, and ExecuteStartPeltierRegulation rejects null.
        /// </summary>
        private string[] _temperatureSetPoint = new string[12];

        /// <summary>
        /// Two-element arrays, created in the constructor, for the ETA time and its caption on each
        /// thermocycler.
        /// </summary>
        private string[] _globalCycleETA;
        private string[] _textETA;

        /// <summary>
        /// Indicator colours per thermocycler, set on each tick from lid, lock and fan readings:
        /// Green for the active state, Gray otherwise.
        /// </summary>
        private Color[] _lidClosedSensorColor = new Color[2];
        private Color[] _lidLockColor = new Color[2];
        private Color[] _lidUnlockColor = new Color[2];
        private Color[] _fanActiveColor = new Color[2];

        /// <summary>
        /// Panel enable flags, both true until OnConnectionChanged learns which thermocycler is
        /// disabled.
        /// </summary>
        private List<bool> _thermoPannelEnabled = new List<bool>() { true, true };

        public IMenuAdapterHolder MenuAdapterHolder { get; }

        /// <summary>
        /// Exposes the disabled thermocycler read at the last connection, or null when none is
        /// disabled.
        /// </summary>
        public ThermoID? DisabledThermo => _disabledThermo;

        /// <summary>
        /// Element 0 is TC1 and element 1 is TC2. A null value is ignored, so the last known
        /// statuses are kept.
        /// </summary>
        public LidStatus[] LidStatuses
        {
            get => _lidsStatus;

            set
            {
                if (value != null)
                {
                    // The array is kept as given, and elements 0 and 1 are copied into the two
                    // per-thermocycler properties, so any non-null value must hold at least two
                    // elements.
                    _lidsStatus = value;
                    Thermocycler1LidStatus = value[0];
                    Thermocycler2LidStatus = value[1];
                }
            }
        }

        /// <summary>
        /// The selected tab index (0 for TC1, 1 for TC2) decides which thermocycler Clear, Start,
        /// Stop and Save act on.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedIndex; 

            set
            {
                _selectedIndex = value;
                // All four recording commands are re-evaluated because
                // CanExecuteClearStartStopSave compares the new index with the disabled
                // thermocycler.
                Clear.RaiseCanExecuteChanged();
                Start.RaiseCanExecuteChanged();
                Stop.RaiseCanExecuteChanged();
                Save.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Both take a two-character parameter, a thermocycler digit then a PID digit, as described
        /// at ExecuteStartPeltierRegulation.
        /// </summary>
        public IDelegateCommandLight StartPIDRegulation { get; }
        public IDelegateCommandLight StopPIDRegulation { get; }

        /// <summary>
        /// Each pair targets one fixed thermocycler. Their availability depends on CyclingStatus1
        /// or CyclingStatus2 and is re-evaluated by OnRoboticChanged and, for Launch, by
        /// UpdateXMLSelected on each tick.
        /// </summary>
        public IDelegateCommandLight LaunchTC1 { get; }
        public IDelegateCommandLight LaunchTC2 { get; }
        public IDelegateCommandLight StopTC1 { get; }
        public IDelegateCommandLight StopTC2 { get; }

        /// <summary>
        /// Exposed from the array so the same instances are used by RefreshEVValues and
        /// ExecuteLidLockThermocycler when they raise CanExecuteChanged.
        /// </summary>
        public IDelegateCommandLight ToggleLidLockThermocycler1 => _toggleLidLockThermocyclerCde[0];
        public IDelegateCommandLight ToggleLidLockThermocycler2 => _toggleLidLockThermocyclerCde[1];

        /// <summary>
        /// These four act on the thermocycler of the selected tab rather than on a fixed one.
        /// </summary>
        public IDelegateCommandLight Clear { get; }
        public IDelegateCommandLight Start { get; }
        public IDelegateCommandLight Stop { get; }
        public IDelegateCommandLight Save { get; }

        public FileInfo XMLFilePartition1
        {
            get => _xmlFilePartition[0];

            // Any file is accepted when it does not exist. An existing file replaces the current
            // one only if it parses as a pressure program.
            set
            {
                // FileInfo has no equality operator, so this is a reference comparison: picking
                // the same path again gives a new object, which is parsed and stored again.
                if (_xmlFilePartition[0] == value)
                {
                    return;
                }

                if (value.Exists)
                {
                    // The parsed program itself is discarded; only success matters here. On
                    // failure ParseXMLPressure has already shown the error in the information bar,
                    // and the previously selected file stays in place.
                    var pressureXml = ParseXMLPressure(value);
                    if (pressureXml == null)
                    {
                        return;
                    }
                }

                _xmlFilePartition[0] = value;
                // Only the file name, without its folder, is shown to the user.
                XMLNamePartition1     = value.Name;
            }
        }

        public FileInfo XMLFileThermocycle1HP1
        {
            get => _xmlFileThermocycleHP1[0]; 
            set
            {
                if (_xmlFileThermocycleHP1[0] == value)
                {
                    return;
                }

                if (value.Exists)
                {
                    var (thermocyclingProgram, convertedList) = ParseXMLThermo(value);

                    // The file is rejected only when both parse results are null, which happens
                    // when ParseXMLThermo caught an error.
                    if (thermocyclingProgram == null && convertedList == null)
                    {
                        return;
                    }
                }

                // Storing the file does not itself re-evaluate LaunchTC1; OnTick calls
                // UpdateXMLSelected, which does, so the Launch button follows on the next
                // successful tick.
                _xmlFileThermocycleHP1[0] = value;
                XMLNameThermocycle11 = value.Name;
            }
        }

        /// <summary>
        /// Same acceptance rule as XMLFileThermocycle1HP1, applied to the HP2 program slot of TC1.
        /// </summary>
        public FileInfo XMLFileThermocycle1HP2
        {
            get => _xmlFileThermocycleHP2[0]; 
            set
            {
                if (_xmlFileThermocycleHP2[0] == value)
                {
                    return;
                }

                if (value.Exists)
                {
                    var(thermocyclingProgram, convertedList) = ParseXMLThermo(value);

                    if (thermocyclingProgram == null && convertedList == null)
                    {
                        return;
                    }
                }

                _xmlFileThermocycleHP2[0] = value;
                XMLNameThermocycle12 = value.Name;
            }
        }

        /// <summary>
        /// Same acceptance rule as XMLFileThermocycle1HP1, applied to the HP3 program slot of TC1.
        /// </summary>
        public FileInfo XMLFileThermocycle1HP3
        {
            get => _xmlFileThermocycleHP3[0]; 
            set
            {
                if (_xmlFileThermocycleHP3[0] == value)
                {
                    return;
                }

                if (value.Exists)
                {
                    var(thermocyclingProgram, convertedList) = ParseXMLThermo(value);

                    if (thermocyclingProgram == null && convertedList == null)
                    {
                        return;
                    }
                }

                _xmlFileThermocycleHP3[0] = value;
                XMLNameThermocycle13 = value.Name;
            }
        }

        /// <summary>
        /// Same acceptance rule as XMLFilePartition1: a release program is a pressure program, so
        /// it is checked with ParseXMLPressure.
        /// </summary>
        public FileInfo XMLFileRelease1
        {
            get => _xmlFileRelease[0]; 

            set
            {
                if (_xmlFileRelease[0] == value)
                {
                    return;
                }

                if (value.Exists)
                {
                    var pressureXml = ParseXMLPressure(value);
                    if (pressureXml == null)
                    {
                        return;
                    }
                }

                _xmlFileRelease[0] = value;
                XMLNameRelease1 = value.Name;
            }
        }

        /// <summary>
        /// TC2 partition slot, element 1 of _xmlFilePartition, with the same acceptance rule as
        /// XMLFilePartition1.
        /// </summary>
        public FileInfo XMLFilePartition2
        {
            get => _xmlFilePartition[1];

            set
            {
                if (_xmlFilePartition[1] == value)
                {
                    return;
                }

                if (value.Exists)
                {
                    var pressureXml = ParseXMLPressure(value);
                    if (pressureXml == null)
                    {
                        return;
                    }
                }

                _xmlFilePartition[1] = value;
                XMLNamePartition2     = value.Name;
            }
        }

        /// <summary>
        /// TC2 HP1 program slot, element 1 of _xmlFileThermocycleHP1, validated through
        /// ParseXMLThermo like the TC1 slots.
        /// </summary>
        public FileInfo XMLFileThermocycle2HP1
        {
            get => _xmlFileThermocycleHP1[1]; 
            set
            {
                if (_xmlFileThermocycleHP1[1] == value)
                {
                    return;
                }

                if (value.Exists)
                {
                    var (thermocyclingProgram, convertedList) = ParseXMLThermo(value);

                    if (thermocyclingProgram == null && convertedList == null)
                    {
                        return;
                    }
                }

                _xmlFileThermocycleHP1[1] = value;
                XMLNameThermocycle21 = value.Name;
            }
        }

        /// <summary>
        /// TC2 HP2 program slot, element 1 of _xmlFileThermocycleHP2, with the same rule.
        /// </summary>
        public FileInfo XMLFileThermocycle2HP2
        {
            get => _xmlFileThermocycleHP2[1]; 
            set
            {
                if (_xmlFileThermocycleHP2[1] == value)
                {
                    return;
                }

                if (value.Exists)
                {
                    var(thermocyclingProgram, convertedList) = ParseXMLThermo(value);

                    if (thermocyclingProgram == null && convertedList == null)
                    {
                        return;
                    }
                }

                _xmlFileThermocycleHP2[1] = value;
                XMLNameThermocycle22 = value.Name;
            }
        }

        /// <summary>
        /// TC2 HP3 program slot, element 1 of _xmlFileThermocycleHP3, with the same rule.
        /// </summary>
        public FileInfo XMLFileThermocycle2HP3
        {
            get => _xmlFileThermocycleHP3[1]; 
            set
            {
                if (_xmlFileThermocycleHP3[1] == value)
                {
                    return;
                }

                if (value.Exists)
                {
                    var(thermocyclingProgram, convertedList) = ParseXMLThermo(value);

                    if (thermocyclingProgram == null && convertedList == null)
                    {
                        return;
                    }
                }

                _xmlFileThermocycleHP3[1] = value;
                XMLNameThermocycle23 = value.Name;
            }
        }

        /// <summary>
        /// TC2 release slot, element 1 of _xmlFileRelease, validated as a pressure program.
        /// </summary>
        public FileInfo XMLFileRelease2
        {
            get => _xmlFileRelease[1]; 

            set
            {
                if (_xmlFileRelease[1] == value)
                {
                    return;
                }

                if (value.Exists)
                {
                    var pressureXml = ParseXMLPressure(value);
                    if (pressureXml == null)
                    {
                        return;
                    }
                }

                _xmlFileRelease[1] = value;
                XMLNameRelease2 = value.Name;
            }
        }

        /// <summary>
        /// These four take "1" or "2" as parameter for TC1 or TC2; the number minus one is compared
        /// with the disabled thermocycler.
        /// </summary>
        public IDelegateCommandLight OpenThermocyclerLid { get; }
        public IDelegateCommandLight CloseThermocyclerLid { get; }
        public IDelegateCommandLight ActivateFan { get; }
        public IDelegateCommandLight DeactivateFan { get; }
        /// <summary>
        /// Both take "1" or "2"; other numbers make the execute methods return without sending
        /// anything.
        /// </summary>
        public IDelegateCommandLight SaveOffsetsTemperature { get; }
        public IDelegateCommandLight ResetOffsetsTemperature { get; }

        /// <summary>
        /// Changed only by ExecuteStart, ExecuteStop and ExecuteSave, together with
        /// _saveThermocyclingTC1.
        /// </summary>
        public Color SaveThermocyclingColorTC1 
        {
            get => _saveThermocyclingColorTC1; 

            set
            {
                if (_saveThermocyclingColorTC1 == value)
                {
                    return;
                }

                _saveThermocyclingColorTC1 = value;
                Notify();
            }
        }

        public Color SaveThermocyclingColorTC2
        {
            get => _saveThermocyclingColorTC2;

            set
            {
                if (_saveThermocyclingColorTC2 == value)
                {
                    return;
                }

                _saveThermocyclingColorTC2 = value;
                Notify();
            }
        }

        /// <summary>
        /// Gates RefreshEVValues, UpdateOffsetsTemperature and OnTick. Most CanExecute methods ask
        /// _communicationService.IsMainServiceActive() directly instead of reading this value.
        /// </summary>
        public bool IsMainServiceActived
        {
            get => _isMainServiceActived;

            set
            {
                if (_isMainServiceActived == value)
                {
                    return;
                }

                _isMainServiceActived = value;
                Notify();
            }
        }

        /// <summary>
        /// The setter swaps the whole array; ExecuteStartPeltierRegulation reads entries 0 to 11
        /// from whichever array is current, so a replacement must keep twelve entries.
        /// </summary>
        public string[] TemperatureSetPoint
        {
            get => _temperatureSetPoint; 
            set => _temperatureSetPoint = value;
        }

        /// <summary>
        /// Every [thermo, plate, sensor] property below follows this pattern: skip an equal value,
        /// store it in the shared array, then Notify. The float comparison is exact, so any change,
        /// however small, raises a notification. This one is filled from GetPIDStatus with PID '1'
        /// and recorded under key 0.
        /// </summary>
        public float TemperatureTC1HP1S1
        {
            get => _temperatures[0, 0, 0];
            set
            {
                if (_temperatures[0, 0, 0] == value)
                {
                    return;
                }

                _temperatures[0, 0, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// User-editable offset for slot [0, 0, 0]. UpdateOffsetsTemperature overwrites it with
        /// Values[0] from the device whenever offsets are read.
        /// </summary>
        public float OffsetTemperatureTC1HP1S1
        {
            get => _offsetsTemperatures[0, 0, 0];
            set
            {
                if (_offsetsTemperatures[0, 0, 0] == value)
                {
                    return;
                }

                _offsetsTemperatures[0, 0, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// The colour property is set on every real status change; an unchanged status returns
        /// before, so the colour is not recomputed. CanExecuteStopPeltierRegulation reads this slot
        /// for PID digit '1'.
        /// </summary>
        public PeltierStatus StatusTC1HP1S1
        {
            get => _peltierStatus[0, 0, 0];
            set
            {
                if (_peltierStatus[0, 0, 0] == value)
                {
                    return;
                }

                _peltierStatus[0, 0, 0] = value;
                ColorStatusTC1HP1S1     = GetColorFromStatus(value);
                Notify();
            }
        }

        public Color ColorStatusTC1HP1S1
        {
            get => _peletierStatusColor[0, 0, 0]; 
            set
            {
                if (_peletierStatusColor[0, 0, 0] == value)
                {
                    return;
                }

                _peletierStatusColor[0, 0, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Filled from GetPIDStatus with PID '2', recorded under key 1 and drawn as temperature
        /// series 1.
        /// </summary>
        public float TemperatureTC1HP1S2
        {
            get => _temperatures[0, 0, 1];
            set
            {
                if (_temperatures[0, 0, 1] == value)
                {
                    return;
                }

                _temperatures[0, 0, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Offset slot [0, 0, 1], read from and saved to position 1 of the six-value offsets array.
        /// </summary>
        public float OffsetTemperatureTC1HP1S2
        {
            get => _offsetsTemperatures[0, 0, 1];
            set
            {
                if (_offsetsTemperatures[0, 0, 1] == value)
                {
                    return;
                }

                _offsetsTemperatures[0, 0, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Read by CanExecuteStopPeltierRegulation for PID digit '2' of TC1.
        /// </summary>
        public PeltierStatus StatusTC1HP1S2
        {
            get => _peltierStatus[0, 0, 1];
            set
            {
                if (_peltierStatus[0, 0, 1] == value)
                {
                    return;
                }

                _peltierStatus[0, 0, 1] = value;
                ColorStatusTC1HP1S2     = GetColorFromStatus(value);
                Notify();
            }
        }

        public Color ColorStatusTC1HP1S2
        {
            get => _peletierStatusColor[0, 0, 1]; 
            set
            {
                if (_peletierStatusColor[0, 0, 1] == value)
                {
                    return;
                }

                _peletierStatusColor[0, 0, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Filled from GetPIDStatus with PID '3', recorded under key 2, and its setpoint feeds the
        /// HP2 dashed series.
        /// </summary>
        public float TemperatureTC1HP2S1
        {
            get => _temperatures[0, 1, 0];
            set
            {
                if (_temperatures[0, 1, 0] == value)
                {
                    return;
                }

                _temperatures[0, 1, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Offset slot [0, 1, 0], position 2 of the offsets array.
        /// </summary>
        public float OffsetTemperatureTC1HP2S1
        {
            get => _offsetsTemperatures[0, 1, 0];
            set
            {
                if (_offsetsTemperatures[0, 1, 0] == value)
                {
                    return;
                }

                _offsetsTemperatures[0, 1, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Read by CanExecuteStopPeltierRegulation for PID digit '3' of TC1.
        /// </summary>
        public PeltierStatus StatusTC1HP2S1
        {
            get => _peltierStatus[0, 1, 0];
            set
            {
                if (_peltierStatus[0, 1, 0] == value)
                {
                    return;
                }

                _peltierStatus[0, 1, 0] = value;
                ColorStatusTC1HP2S1     = GetColorFromStatus(value);
                Notify();
            }
        }

        public Color ColorStatusTC1HP2S1
        {
            get => _peletierStatusColor[0, 1, 0]; 
            set
            {
                if (_peletierStatusColor[0, 1, 0] == value)
                {
                    return;
                }

                _peletierStatusColor[0, 1, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Filled from GetPIDStatus with PID '4' and recorded under key 3.
        /// </summary>
        public float TemperatureTC1HP2S2
        {
            get => _temperatures[0, 1, 1];
            set
            {
                if (_temperatures[0, 1, 1] == value)
                {
                    return;
                }

                _temperatures[0, 1, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Offset slot [0, 1, 1], position 3 of the offsets array.
        /// </summary>
        public float OffsetTemperatureTC1HP2S2
        {
            get => _offsetsTemperatures[0, 1, 1];
            set
            {
                if (_offsetsTemperatures[0, 1, 1] == value)
                {
                    return;
                }

                _offsetsTemperatures[0, 1, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Read by CanExecuteStopPeltierRegulation for PID digit '4' of TC1.
        /// </summary>
        public PeltierStatus StatusTC1HP2S2
        {
            get => _peltierStatus[0, 1, 1];
            set
            {
                if (_peltierStatus[0, 1, 1] == value)
                {
                    return;
                }

                _peltierStatus[0, 1, 1] = value;
                ColorStatusTC1HP2S2     = GetColorFromStatus(value);
                Notify();
            }
        }

        public Color ColorStatusTC1HP2S2
        {
            get => _peletierStatusColor[0, 1, 1]; 
            set
            {
                if (_peletierStatusColor[0, 1, 1] == value)
                {
                    return;
                }

                _peletierStatusColor[0, 1, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Filled from GetPIDStatus with PID '5', recorded under key 4, and its setpoint feeds the
        /// HP3 dashed series.
        /// </summary>
        public float TemperatureTC1HP3S1
        {
            get => _temperatures[0, 2, 0];
            set
            {
                if (_temperatures[0, 2, 0] == value)
                {
                    return;
                }

                _temperatures[0, 2, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Offset slot [0, 2, 0], position 4 of the offsets array.
        /// </summary>
        public float OffsetTemperatureTC1HP3S1
        {
            get => _offsetsTemperatures[0, 2, 0];
            set
            {
                if (_offsetsTemperatures[0, 2, 0] == value)
                {
                    return;
                }

                _offsetsTemperatures[0, 2, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Read by CanExecuteStopPeltierRegulation for PID digit '5' of TC1.
        /// </summary>
        public PeltierStatus StatusTC1HP3S1
        {
            get => _peltierStatus[0, 2, 0];
            set
            {
                if (_peltierStatus[0, 2, 0] == value)
                {
                    return;
                }

                _peltierStatus[0, 2, 0] = value;
                ColorStatusTC1HP3S1     = GetColorFromStatus(value);
                Notify();
            }
        }

        public Color ColorStatusTC1HP3S1
        {
            get => _peletierStatusColor[0, 2, 0]; 
            set
            {
                if (_peletierStatusColor[0, 2, 0] == value)
                {
                    return;
                }

                _peletierStatusColor[0, 2, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Filled from GetPIDStatus with PID '6' and recorded under key 5.
        /// </summary>
        public float TemperatureTC1HP3S2
        {
            get => _temperatures[0, 2, 1];
            set
            {
                if (_temperatures[0, 2, 1] == value)
                {
                    return;
                }

                _temperatures[0, 2, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Offset slot [0, 2, 1], position 5, the last of the six offsets.
        /// </summary>
        public float OffsetTemperatureTC1HP3S2
        {
            get => _offsetsTemperatures[0, 2, 1];
            set
            {
                if (_offsetsTemperatures[0, 2, 1] == value)
                {
                    return;
                }

                _offsetsTemperatures[0, 2, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Read by CanExecuteStopPeltierRegulation for PID digit '6' of TC1.
        /// </summary>
        public PeltierStatus StatusTC1HP3S2
        {
            get => _peltierStatus[0, 2, 1];
            set
            {
                if (_peltierStatus[0, 2, 1] == value)
                {
                    return;
                }

                _peltierStatus[0, 2, 1] = value;
                ColorStatusTC1HP3S2     = GetColorFromStatus(value);
                Notify();
            }
        }

        public Color ColorStatusTC1HP3S2
        {
            get => _peletierStatusColor[0, 2, 1]; 
            set
            {
                if (_peletierStatusColor[0, 2, 1] == value)
                {
                    return;
                }

                _peletierStatusColor[0, 2, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Shares slot 0 of _currentHeatSinkTemperatureThermocycler with
        /// CurrentHeatsinkTemperatureThermocycler1. OnTick writes through that other property, and
        /// this one is what the recording change test and key 6 read.
        /// </summary>
        public float TemperatureTC1Heatsink
        {
            get => _currentHeatSinkTemperatureThermocycler[0];
            set
            {
                if (_currentHeatSinkTemperatureThermocycler[0] == value)
                {
                    return;
                }

                _currentHeatSinkTemperatureThermocycler[0] = value;
                Notify();
            }
        }

        /// <summary>
        /// True means in fault. OnTick sets it from IsThermalFuseInFault, and the colour becomes
        /// Red in fault and Gray otherwise.
        /// </summary>
        public bool StatusTC1ThermalFuse
        {
            get => _thermalFuseStatusTC1;
            set
            {
                if (_thermalFuseStatusTC1 == value)
                {
                    return;
                }

                _thermalFuseStatusTC1 = value;
                ColorStatusTC1ThermalFuse = GetColorFromThermalFuse(value);
                Notify();
            }
        }

        public Color ColorStatusTC1ThermalFuse
        {
            get => _thermalFuseStatusColorTC1;
            set
            {
                if (_thermalFuseStatusColorTC1 == value)
                {
                    return;
                }
                _thermalFuseStatusColorTC1 = value;
                Notify();
            }
        }

        /// <summary>
        /// TC2 counterpart of TemperatureTC1HP1S1: PID '1' of TC2, key 0 of
        /// _thermocyclingPointsTC2.
        /// </summary>
        public float TemperatureTC2HP1S1
        {
            get => _temperatures[1, 0, 0];
            set
            {
                if (_temperatures[1, 0, 0] == value)
                {
                    return;
                }

                _temperatures[1, 0, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Offset slot [1, 0, 0], position 0 of the TC2 offsets array.
        /// </summary>
        public float OffsetTemperatureTC2HP1S1
        {
            get => _offsetsTemperatures[1, 0, 0];
            set
            {
                if (_offsetsTemperatures[1, 0, 0] == value)
                {
                    return;
                }

                _offsetsTemperatures[1, 0, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Read by CanExecuteStopPeltierRegulation for parameter "11".
        /// </summary>
        public PeltierStatus StatusTC2HP1S1
        {
            get => _peltierStatus[1, 0, 0];
            set
            {
                if (_peltierStatus[1, 0, 0] == value)
                {
                    return;
                }

                _peltierStatus[1, 0, 0] = value;
                ColorStatusTC2HP1S1     = GetColorFromStatus(value);
                Notify();
            }
        }

        public Color ColorStatusTC2HP1S1
        {
            get => _peletierStatusColor[1, 0, 0]; 
            set
            {
                if (_peletierStatusColor[1, 0, 0] == value)
                {
                    return;
                }

                _peletierStatusColor[1, 0, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// PID '2' of TC2, key 1 of the TC2 recording.
        /// </summary>
        public float TemperatureTC2HP1S2
        {
            get => _temperatures[1, 0, 1];
            set
            {
                if (_temperatures[1, 0, 1] == value)
                {
                    return;
                }

                _temperatures[1, 0, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Offset slot [1, 0, 1], position 1 of the TC2 offsets array.
        /// </summary>
        public float OffsetTemperatureTC2HP1S2
        {
            get => _offsetsTemperatures[1, 0, 1];
            set
            {
                if (_offsetsTemperatures[1, 0, 1] == value)
                {
                    return;
                }

                _offsetsTemperatures[1, 0, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Read by CanExecuteStopPeltierRegulation for parameter "12".
        /// </summary>
        public PeltierStatus StatusTC2HP1S2
        {
            get => _peltierStatus[1, 0, 1];
            set
            {
                if (_peltierStatus[1, 0, 1] == value)
                {
                    return;
                }

                _peltierStatus[1, 0, 1] = value;
                ColorStatusTC2HP1S2     = GetColorFromStatus(value);
                Notify();
            }
        }

        public Color ColorStatusTC2HP1S2
        {
            get => _peletierStatusColor[1, 0, 1]; 
            set
            {
                if (_peletierStatusColor[1, 0, 1] == value)
                {
                    return;
                }

                _peletierStatusColor[1, 0, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// PID '3' of TC2, key 2, also the source of the TC2 HP2 setpoint series.
        /// </summary>
        public float TemperatureTC2HP2S1
        {
            get => _temperatures[1, 1, 0];
            set
            {
                if (_temperatures[1, 1, 0] == value)
                {
                    return;
                }

                _temperatures[1, 1, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Offset slot [1, 1, 0], position 2 of the TC2 offsets array.
        /// </summary>
        public float OffsetTemperatureTC2HP2S1
        {
            get => _offsetsTemperatures[1, 1, 0];
            set
            {
                if (_offsetsTemperatures[1, 1, 0] == value)
                {
                    return;
                }

                _offsetsTemperatures[1, 1, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Read by CanExecuteStopPeltierRegulation for parameter "13".
        /// </summary>
        public PeltierStatus StatusTC2HP2S1
        {
            get => _peltierStatus[1, 1, 0];
            set
            {
                if (_peltierStatus[1, 1, 0] == value)
                {
                    return;
                }

                _peltierStatus[1, 1, 0] = value;
                ColorStatusTC2HP2S1     = GetColorFromStatus(value);
                Notify();
            }
        }

        public Color ColorStatusTC2HP2S1
        {
            get => _peletierStatusColor[1, 1, 0]; 
            set
            {
                if (_peletierStatusColor[1, 1, 0] == value)
                {
                    return;
                }

                _peletierStatusColor[1, 1, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// PID '4' of TC2, key 3 of the TC2 recording.
        /// </summary>
        public float TemperatureTC2HP2S2
        {
            get => _temperatures[1, 1, 1];
            set
            {
                if (_temperatures[1, 1, 1] == value)
                {
                    return;
                }

                _temperatures[1, 1, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Offset slot [1, 1, 1], position 3 of the TC2 offsets array.
        /// </summary>
        public float OffsetTemperatureTC2HP2S2
        {
            get => _offsetsTemperatures[1, 1, 1];
            set
            {
                if (_offsetsTemperatures[1, 1, 1] == value)
                {
                    return;
                }

                _offsetsTemperatures[1, 1, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Read by CanExecuteStopPeltierRegulation for parameter "14".
        /// </summary>
        public PeltierStatus StatusTC2HP2S2
        {
            get => _peltierStatus[1, 1, 1];
            set
            {
                if (_peltierStatus[1, 1, 1] == value)
                {
                    return;
                }

                _peltierStatus[1, 1, 1] = value;
                ColorStatusTC2HP2S2     = GetColorFromStatus(value);
                Notify();
            }
        }

        public Color ColorStatusTC2HP2S2
        {
            get => _peletierStatusColor[1, 1, 1]; 
            set
            {
                if (_peletierStatusColor[1, 1, 1] == value)
                {
                    return;
                }

                _peletierStatusColor[1, 1, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// PID '5' of TC2, key 4, also the source of the TC2 HP3 setpoint series.
        /// </summary>
        public float TemperatureTC2HP3S1
        {
            get => _temperatures[1, 2, 0];
            set
            {
                if (_temperatures[1, 2, 0] == value)
                {
                    return;
                }

                _temperatures[1, 2, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Offset slot [1, 2, 0], position 4 of the TC2 offsets array.
        /// </summary>
        public float OffsetTemperatureTC2HP3S1
        {
            get => _offsetsTemperatures[1, 2, 0];
            set
            {
                if (_offsetsTemperatures[1, 2, 0] == value)
                {
                    return;
                }

                _offsetsTemperatures[1, 2, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Read by CanExecuteStopPeltierRegulation for parameter "15".
        /// </summary>
        public PeltierStatus StatusTC2HP3S1
        {
            get => _peltierStatus[1, 2, 0];
            set
            {
                if (_peltierStatus[1, 2, 0] == value)
                {
                    return;
                }

                _peltierStatus[1, 2, 0] = value;
                ColorStatusTC2HP3S1     = GetColorFromStatus(value);
                Notify();
            }
        }

        public Color ColorStatusTC2HP3S1
        {
            get => _peletierStatusColor[1, 2, 0]; 
            set
            {
                if (_peletierStatusColor[1, 2, 0] == value)
                {
                    return;
                }

                _peletierStatusColor[1, 2, 0] = value;
                Notify();
            }
        }

        /// <summary>
        /// PID '6' of TC2, key 5 of the TC2 recording.
        /// </summary>
        public float TemperatureTC2HP3S2
        {
            get => _temperatures[1, 2, 1];
            set
            {
                if (_temperatures[1, 2, 1] == value)
                {
                    return;
                }

                _temperatures[1, 2, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Offset slot [1, 2, 1], position 5 of the TC2 offsets array.
        /// </summary>
        public float OffsetTemperatureTC2HP3S2
        {
            get => _offsetsTemperatures[1, 2, 1];
            set
            {
                if (_offsetsTemperatures[1, 2, 1] == value)
                {
                    return;
                }

                _offsetsTemperatures[1, 2, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Read by CanExecuteStopPeltierRegulation for parameter "16".
        /// </summary>
        public PeltierStatus StatusTC2HP3S2
        {
            get => _peltierStatus[1, 2, 1];
            set
            {
                if (_peltierStatus[1, 2, 1] == value)
                {
                    return;
                }

                _peltierStatus[1, 2, 1] = value;
                ColorStatusTC2HP3S2     = GetColorFromStatus(value);
                Notify();
            }
        }

        public Color ColorStatusTC2HP3S2
        {
            get => _peletierStatusColor[1, 2, 1]; 
            set
            {
                if (_peletierStatusColor[1, 2, 1] == value)
                {
                    return;
                }

                _peletierStatusColor[1, 2, 1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Shares slot 1 of _currentHeatSinkTemperatureThermocycler with
        /// CurrentHeatsinkTemperatureThermocycler2, so the TC2 change test reads what OnTick wrote
        /// through that property.
        /// </summary>
        public float TemperatureTC2Heatsink
        {
            get => _currentHeatSinkTemperatureThermocycler[1];
            set
            {
                if (_currentHeatSinkTemperatureThermocycler[1] == value)
                {
                    return;
                }

                _currentHeatSinkTemperatureThermocycler[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// True means in fault, as for TC1; the colour follows through GetColorFromThermalFuse.
        /// </summary>
        public bool StatusTC2ThermalFuse
        {
            get => _thermalFuseStatusTC2;
            set
            {
                if (_thermalFuseStatusTC2 == value)
                {
                    return;
                }

                _thermalFuseStatusTC2 = value;
                ColorStatusTC2ThermalFuse = GetColorFromThermalFuse(value);
                Notify();
            }
        }

        public Color ColorStatusTC2ThermalFuse
        {
            get => _thermalFuseStatusColorTC2;
            set
            {
                if (_thermalFuseStatusColorTC2 == value)
                {
                    return;
                }
                _thermalFuseStatusColorTC2 = value;
                Notify();
            }
        }

        /// <summary>
        /// Unlike most properties here, the file-name setters have no equality check and notify on
        /// every write.
        /// </summary>
        public string XMLNamePartition1
        {
            get => _xmlNamePartition1;
            set
            {
                _xmlNamePartition1 = value;
                Notify();
            }
        }

        public string XMLNameThermocycle11
        {
            get => _xmlNameThermocycle11;
            set
            {
                _xmlNameThermocycle11 = value;
                Notify();
            }
        }

        public string XMLNameThermocycle12
        {
            get => _xmlNameThermocycle12;
            set
            {
                _xmlNameThermocycle12 = value;
                Notify();
            }
        }

        public string XMLNameThermocycle13
        {
            get => _xmlNameThermocycle13;
            set
            {
                _xmlNameThermocycle13 = value;
                Notify();
            }
        }

        public string XMLNameRelease1
        {
            get => _xmlNameRelease1;
            set
            {
                _xmlNameRelease1 = value;
                Notify();
            }
        }

        public string XMLNamePartition2
        {
            get => _xmlNamePartition2;
            set
            {
                _xmlNamePartition2 = value;
                Notify();
            }
        }

        public string XMLNameThermocycle21
        {
            get => _xmlNameThermocycle21;
            set
            {
                _xmlNameThermocycle21 = value;
                Notify();
            }
        }

        public string XMLNameThermocycle22
        {
            get => _xmlNameThermocycle22;
            set
            {
                _xmlNameThermocycle22 = value;
                Notify();
            }
        }

        public string XMLNameThermocycle23
        {
            get => _xmlNameThermocycle23;
            set
            {
                _xmlNameThermocycle23 = value;
                Notify();
            }
        }

        public string XMLNameRelease2
        {
            get => _xmlNameRelease2;
            set
            {
                _xmlNameRelease2 = value;
                Notify();
            }
        }

        /// <summary>
        /// Set only from OnRoboticChanged. OnTick also uses it to blank the ETA texts while the
        /// cycle is Stopped.
        /// </summary>
        public ThermocyclingStatus CyclingStatus1
        {
            get => _thermocyclingStatus[0]; 
            set
            {
                if (_thermocyclingStatus[0] == value)
                {
                    return;
                }

                _thermocyclingStatus[0] = value;
                Notify();
            }
        }

        public ThermocyclingStatus CyclingStatus2
        {
            get => _thermocyclingStatus[1]; 
            set
            {
                if (_thermocyclingStatus[1] == value)
                {
                    return;
                }

                _thermocyclingStatus[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Both fan commands are re-evaluated because each CanExecute reads the fan state of the
        /// thermocycler named by its parameter.
        /// </summary>
        public FanStatus FanStatusTC1
        {
            get => _fanStatusTC1;

            set
            {
                if (_fanStatusTC1 == value)
                {
                    return;
                }

                _fanStatusTC1 = value;
                ActivateFan.RaiseCanExecuteChanged();
                DeactivateFan.RaiseCanExecuteChanged();
                Notify();
            }
        }

        public FanStatus FanStatusTC2
        {
            get => _fanStatusTC2;

            set
            {
                if (_fanStatusTC2 == value)
                {
                    return;
                }

                _fanStatusTC2 = value;
                ActivateFan.RaiseCanExecuteChanged();
                DeactivateFan.RaiseCanExecuteChanged();
                Notify();
            }
        }
        /// <summary>
        /// Read from the device on each tick; the recording logic compares it with the last stored
        /// pressure.
        /// </summary>
        public float CurrentPressureThermocycler1
        {
            get => _currentPressureThermocycler[0];
            set
            {
                if (_currentPressureThermocycler[0] == value)
                {
                    return;
                }

                _currentPressureThermocycler[0] = value;
                Notify();
            }
        }

        public float CurrentPressureThermocycler2
        {
            get => _currentPressureThermocycler[1];
            set
            {
                if (_currentPressureThermocycler[1] == value)
                {
                    return;
                }

                _currentPressureThermocycler[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Written by OnTick; shares storage with TemperatureTC1Heatsink.
        /// </summary>
        public float CurrentHeatsinkTemperatureThermocycler1
        {
            get => _currentHeatSinkTemperatureThermocycler[0];
            set
            {
                if (_currentHeatSinkTemperatureThermocycler[0] == value)
                {
                    return;
                }

                _currentHeatSinkTemperatureThermocycler[0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Written by OnTick; shares storage with TemperatureTC2Heatsink.
        /// </summary>
        public float CurrentHeatsinkTemperatureThermocycler2
        {
            get => _currentHeatSinkTemperatureThermocycler[1];
            set
            {
                if (_currentHeatSinkTemperatureThermocycler[1] == value)
                {
                    return;
                }

                _currentHeatSinkTemperatureThermocycler[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Set by OnRoboticChanged from CyclingStatus1.
        /// </summary>
        public Color LedColorThermocycler1
        {
            get => _ledColorThermocycler[0];
            set
            {
                if (_ledColorThermocycler[0] == value)
                {
                    return;
                }

                _ledColorThermocycler[0] = value;
                Notify();
            }
        }

        public Color LedColorThermocycler2
        {
            get => _ledColorThermocycler[1];
            set
            {
                if (_ledColorThermocycler[1] == value)
                {
                    return;
                }

                _ledColorThermocycler[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Set through LidStatuses. The lid move commands refuse to move TC2's lid while this is
        /// NotClosed.
        /// </summary>
        public LidStatus Thermocycler1LidStatus
        {
            get => _thermocycler1LidStatus;
            set
            {
                if (_thermocycler1LidStatus == value)
                {
                    return;
                }

                _thermocycler1LidStatus = value;
                Notify();
            }
        }

        /// <summary>
        /// The lid move commands refuse to move TC1's lid while this is NotClosed.
        /// </summary>
        public LidStatus Thermocycler2LidStatus
        {
            get => _thermocycler2LidStatus;
            set
            {
                if (_thermocycler2LidStatus == value)
                {
                    return;
                }

                _thermocycler2LidStatus = value;
                Notify();
            }
        }

        /// <summary>
        /// ExecuteLidLockThermocycler1 sends whatever this holds at the moment the command runs, so
        /// the toggle binding decides the requested state.
        /// </summary>
        public bool LidLockThermocycler1
        {
            get => _lidLockThermocycler[0];
            set
            {
                // Changes are ignored while a lock command is running for this thermocycler.
                if (_lidLockThermocycler[0] == value || _lidLockThermocyclerCdeInProgress[0])
                {
                    return;
                }

                _lidLockThermocycler[0] = value;
                Notify();
            }
        }

        public bool LidLockThermocycler2
        {
            get => _lidLockThermocycler[1];
            set
            {
                if (_lidLockThermocycler[1] == value || _lidLockThermocyclerCdeInProgress[1])
                {
                    return;
                }

                _lidLockThermocycler[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// From GetLidLockStatuses on each tick; Locked turns LidLockColorTC1 green.
        /// </summary>
        public LidLockStatus LidLockStatusTC1
        {
            get => _lidLockStatus[0];
            set
            {
                if (_lidLockStatus[0] == value)
                {
                    return;
                }

                _lidLockStatus[0] = value;
                Notify();
            }
        }

        public LidLockStatus LidLockStatusTC2
        {
            get => _lidLockStatus[1];
            set
            {
                if (_lidLockStatus[1] == value)
                {
                    return;
                }

                _lidLockStatus[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// From the same GetLidLockStatuses call; Unlocked turns LidUnlockColorTC1 green.
        /// </summary>
        public LidUnlockStatus LidUnlockStatusTC1
        {
           get => _lidUnlockStatus[0];
            set
            {
                if (_lidUnlockStatus[0] == value)
                {
                    return;
                }

                _lidUnlockStatus[0] = value;
                Notify();
            }
        }

        public LidUnlockStatus LidUnlockStatusTC2
        {
           get => _lidUnlockStatus[1];
            set
            {
                if (_lidUnlockStatus[1] == value)
                {
                    return;
                }

                _lidUnlockStatus[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Green only while LidStatuses[0] is Closed.
        /// </summary>
        public Color LidClosedSensorColorTC1
        {
            get => _lidClosedSensorColor[0];
            set
            {
                if (_lidClosedSensorColor[0] == value)
                {
                    return;
                }

                _lidClosedSensorColor[0] = value;
                Notify();
            }
        }

        public Color LidClosedSensorColorTC2
        {
            get => _lidClosedSensorColor[1];
            set
            {
                if (_lidClosedSensorColor[1] == value)
                {
                    return;
                }

                _lidClosedSensorColor[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Green only while LidLockStatusTC1 is Locked.
        /// </summary>
        public Color LidLockColorTC1
        {
            get => _lidLockColor[0];
            set
            {
                if (_lidLockColor[0] == value)
                {
                    return;
                }

                _lidLockColor[0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Green only while LidUnlockStatusTC1 is Unlocked.
        /// </summary>
        public Color LidUnlockColorTC1
        {
            get => _lidUnlockColor[0];
            set
            {
                if (_lidUnlockColor[0] == value)
                {
                    return;
                }

                _lidUnlockColor[0] = value;
                Notify();
            }
        }
        /// <summary>
        /// Green only while LidLockStatusTC2 is Locked.
        /// </summary>
        public Color LidLockColorTC2
        {
            get => _lidLockColor[1];
            set
            {
                if (_lidLockColor[1] == value)
                {
                    return;
                }

                _lidLockColor[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Green only while LidUnlockStatusTC2 is Unlocked.
        /// </summary>
        public Color LidUnlockColorTC2
        {
            get => _lidUnlockColor[1];
            set
            {
                if (_lidUnlockColor[1] == value)
                {
                    return;
                }

                _lidUnlockColor[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Green only while FanStatusTC1 is On.
        /// </summary>
        public Color FanActiveColorTC1
        {
            get => _fanActiveColor[0];
            set
            {
                if (_fanActiveColor[0] == value)
                {
                    return;
                }

                _fanActiveColor[0] = value;
                Notify();
            }
        }

        /// <summary>
        /// Green only while FanStatusTC2 is On.
        /// </summary>
        public Color FanActiveColorTC2
        {
            get => _fanActiveColor[1];

            set
            {
                if (_fanActiveColor[1] == value)
                {
                    return;
                }

                _fanActiveColor[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// OnTick replaces items by index rather than setting this property, so the view sees
        /// changes through the collection's own replace notifications.
        /// </summary>
        public ObservableCollection<ushort> CurrentStepsCountTC1
        {
            get => _currentStepsCountTC1; 
            set
            {
                if (_currentStepsCountTC1 == value)
                {
                    return;
                }

                _currentStepsCountTC1 = value;
                Notify();
            }
        }

        public ObservableCollection<ushort> CurrentStepsCountTC2
        {
            get => _currentStepsCountTC2; 
            set
            {
                if (_currentStepsCountTC2 == value)
                {
                    return;
                }

                _currentStepsCountTC2 = value;
                Notify();
            }
        }

        public ObservableCollection<ushort> TotalStepsCountTC1
        {
            get => _totalStepsCountTC1; 
            set
            {
                if (_totalStepsCountTC1 == value)
                {
                    return;
                }

                _totalStepsCountTC1 = value;
                Notify();
            }
        }

        public ObservableCollection<ushort> TotalStepsCountTC2
        {
            get => _totalStepsCountTC2; 
            set
            {
                if (_totalStepsCountTC2 == value)
                {
                    return;
                }

                _totalStepsCountTC2 = value;
                Notify();
            }
        }

        /// <summary>
        /// Backed by _globalCycleETA[0], which the constructor creates with two empty strings.
        /// </summary>
        public string GlobalCycleTC1ETA
        {
            get => _globalCycleETA[0]; 
            set
            {
                if (_globalCycleETA[0] == value)
                {
                    return;
                }

                _globalCycleETA[0] = value;
                Notify();
            }
        }

        public string GlobalCycleTC2ETA
        {
            get => _globalCycleETA[1]; 
            set
            {
                if (_globalCycleETA[1] == value)
                {
                    return;
                }

                _globalCycleETA[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Caption shown next to the TC1 ETA; empty while the cycle is Stopped.
        /// </summary>
        public string TextETA1
        {
            get => _textETA[0]; 
            set
            {
                if (_textETA[0] == value)
                {
                    return;
                }

                _textETA[0] = value;
                Notify();
            }
        }

        public string TextETA2
        {
            get => _textETA[1]; 
            set
            {
                if (_textETA[1] == value)
                {
                    return;
                }

                _textETA[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Set by OnConnectionChanged to false when TC1 is the disabled thermocycler.
        /// </summary>
        public bool TC1PannelEnabled
        {
            get => _thermoPannelEnabled[0]; 
            set
            {
                if (_thermoPannelEnabled[0] == value)
                {
                    return;
                }

                _thermoPannelEnabled[0] = value;
                Notify();
            }
        }

        public bool TC2PannelEnabled
        {
            get => _thermoPannelEnabled[1]; 
            set
            {
                if (_thermoPannelEnabled[1] == value)
                {
                    return;
                }

                _thermoPannelEnabled[1] = value;
                Notify();
            }
        }

        /// <summary>
        /// Created in the constructor with one series each; ExecuteClear replaces the Values of
        /// each series, not the collection itself.
        /// </summary>
        public SeriesCollection SeriesPressureTC1 { get; set; }
        public SeriesCollection SeriesTemperatureTC1 { get; set; }

        public SeriesCollection SeriesPressureTC2 { get; set; }
        public SeriesCollection SeriesTemperatureTC2 { get; set; }

        /// <summary>
        /// Time labels for the chart window, rebuilt on each redraw with at most DURATION_SIZE
        /// entries in HH:mm:ss form.
        /// </summary>
        public List<string> SeriesDurationTC1 { get; set; }
        public List<string> SeriesDurationTC2 { get; set; }

        /// <summary>
        /// Raised at the end of every tick that finishes without an exception, after the command
        /// states are refreshed.
        /// </summary>
        public event Action? OnUpdateButtons;

        /// <summary>
        /// The order matters: commands and charts exist before the file setters and
        /// OnConnectionChanged run, and the connection state is applied before the events are
        /// hooked.
        /// </summary>
        public ThermoViewModel(ICommunicationService communicationService, IInformationBar informationBar, IMenuAdapterHolder menuAdapterHolder)
        {
            _communicationService = communicationService;
            _informationBar       = informationBar;
            MenuAdapterHolder     = menuAdapterHolder;

            // Commands without a type argument bind parameterless methods; the
            // DelegateCommandLight<string> ones receive the command parameter, a thermocycler or
            // PID code as text.
            LaunchTC1 = new DelegateCommandLight(ExecuteLaunchTC1, CanExecuteSendLaunchTC1);
            LaunchTC2 = new DelegateCommandLight(ExecuteLaunchTC2, CanExecuteSendLaunchTC2);

            StopTC1 = new DelegateCommandLight(ExecuteStopTC1, CanExecuteSendStopTC1);
            StopTC2 = new DelegateCommandLight(ExecuteStopTC2, CanExecuteSendStopTC2);

            Clear = new DelegateCommandLight(ExecuteClear, CanExecuteClearStartStopSave);
            Start = new DelegateCommandLight(ExecuteStart, CanExecuteClearStartStopSave);
            Stop  = new DelegateCommandLight(ExecuteStop,  CanExecuteClearStartStopSave);
            Save  = new DelegateCommandLight(ExecuteSave,  CanExecuteClearStartStopSave);

            OpenThermocyclerLid   = new DelegateCommandLight<string>(ExecuteThermocyclerLidOpening, CanExecuteThermocyclerLidOpening);
            CloseThermocyclerLid  = new DelegateCommandLight<string>(ExecuteThermocyclerLidClosing, CanExecuteThermocyclerLidClosing);
            ActivateFan           = new DelegateCommandLight<string>(ExecuteFanActivation, CanExecuteActivateFan);
            DeactivateFan         = new DelegateCommandLight<string>(ExecuteFanDeactivation, CanExecuteDeactivateFan);
            StartPIDRegulation    = new DelegateCommandLight<string>(ExecuteStartPeltierRegulation, CanExecuteStartPeltierRegulation);
            StopPIDRegulation     = new DelegateCommandLight<string>(ExecuteStopPeltierRegulation, CanExecuteStopPeltierRegulation);
            _toggleLidLockThermocyclerCde[0] = new DelegateCommandLight(ExecuteLidLockThermocycler1, CanExecuteLidLockThermocycler1);
            _toggleLidLockThermocyclerCde[1] = new DelegateCommandLight(ExecuteLidLockThermocycler2, CanExecuteLidLockThermocycler2);
            SaveOffsetsTemperature      = new DelegateCommandLight<string>(ExecuteSaveOffsetsTemperature, CanExecuteOffsetsTemperature);
            ResetOffsetsTemperature     = new DelegateCommandLight<string>(ExecuteResetOffsetsTemperature, CanExecuteOffsetsTemperature);

            // Each pressure chart has a single series, series 0, which OnTick writes by position.
            SeriesPressureTC1 = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "TC 1",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                }
            };

            SeriesPressureTC2 = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "TC 2",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                }
            };

            // Ten series in a fixed order: 0 to 5 match recording keys 0 to 5, 6 is the heatsink,
            // and 7 to 9 are the dashed setpoints of HP1, HP2 and HP3. OnTick writes them by
            // position, so reordering here changes which line shows which value.
            SeriesTemperatureTC1 = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "HP1 1",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                },
                new LineSeries
                {
                    Title = "HP1 2",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                },
                new LineSeries
                {
                    Title = "HP2 1",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                },
                new LineSeries
                {
                    Title = "HP2 2",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                },
                new LineSeries
                {
                    Title = "HP3 1",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                },
                new LineSeries
                {
                    Title = "HP3 2",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                },
                new LineSeries
                {
                    Title = "Heatsink",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                },
                new LineSeries
                {
                    Title = "HP1 Setpoint",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0,
                    LineSmoothness = 0.0,
                    StrokeDashArray = new DoubleCollection()
                    {
                        5.0,
                        5.0
                    }
                },
                new LineSeries
                {
                    Title = "HP2 Setpoint",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0,
                    LineSmoothness = 0.0,
                    StrokeDashArray = new DoubleCollection()
                    {
                        5.0,
                        5.0
                    }
                },
                new LineSeries
                {
                    Title = "HP3 Setpoint",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0,
                    LineSmoothness = 0.0,
                    StrokeDashArray = new DoubleCollection()
                    {
                        5.0,
                        5.0
                    }
                }
            };

            // Same ten-series layout as SeriesTemperatureTC1, for TC2.
            SeriesTemperatureTC2 = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "HP1 1",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                },
                new LineSeries
                {
                    Title = "HP1 2",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                },
                new LineSeries
                {
                    Title = "HP2 1",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                },
                new LineSeries
                {
                    Title = "HP2 2",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                },
                new LineSeries
                {
                    Title = "HP3 1",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                },
                new LineSeries
                {
                    Title = "HP3 2",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                },
                new LineSeries
                {
                    Title = "Heatsink",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0
                },
                new LineSeries
                {
                    Title = "HP1 Setpoint",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0,
                    LineSmoothness = 0.0,
                    StrokeDashArray = new DoubleCollection()
                    {
                        5.0,
                        5.0
                    }
                },
                new LineSeries
                {
                    Title = "HP2 Setpoint",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0,
                    LineSmoothness = 0.0,
                    StrokeDashArray = new DoubleCollection()
                    {
                        5.0,
                        5.0
                    }
                },
                new LineSeries
                {
                    Title = "HP3 Setpoint",
                    Values = CreateChartValues(),
                    PointGeometrySize = 1.0,
                    LineSmoothness = 0.0,
                    StrokeDashArray = new DoubleCollection()
                    {
                        5.0,
                        5.0
                    }
                }
            };

            SeriesDurationTC1 = new List<string>();
            SeriesDurationTC2 = new List<string>();

            _pressurePointsTC1 = new List<(float, uint)>();
            _pressurePointsTC2 = new List<(float, uint)>();

            // Seven temperature lists, keys 0 to 5 for the sensors and 6 for the heatsink, must
            // exist before the first tick records anything.
            _thermocyclingPointsTC1[0] = new List<(float, float)>();
            _thermocyclingPointsTC1[1] = new List<(float, float)>();
            _thermocyclingPointsTC1[2] = new List<(float, float)>();
            _thermocyclingPointsTC1[3] = new List<(float, float)>();
            _thermocyclingPointsTC1[4] = new List<(float, float)>();
            _thermocyclingPointsTC1[5] = new List<(float, float)>();
            _thermocyclingPointsTC1[6] = new List<(float, float)>();

            _thermocyclingPointsTC2[0] = new List<(float, float)>();
            _thermocyclingPointsTC2[1] = new List<(float, float)>();
            _thermocyclingPointsTC2[2] = new List<(float, float)>();
            _thermocyclingPointsTC2[3] = new List<(float, float)>();
            _thermocyclingPointsTC2[4] = new List<(float, float)>();
            _thermocyclingPointsTC2[5] = new List<(float, float)>();
            _thermocyclingPointsTC2[6] = new List<(float, float)>();

            // Six PWM lists only, keys 0 to 5; the heatsink has no PWM.
            _heatinPlatePwmTC1[0] = new List<ushort>();
            _heatinPlatePwmTC1[1] = new List<ushort>();
            _heatinPlatePwmTC1[2] = new List<ushort>();
            _heatinPlatePwmTC1[3] = new List<ushort>();
            _heatinPlatePwmTC1[4] = new List<ushort>();
            _heatinPlatePwmTC1[5] = new List<ushort>();

            _heatinPlatePwmTC2[0] = new List<ushort>();
            _heatinPlatePwmTC2[1] = new List<ushort>();
            _heatinPlatePwmTC2[2] = new List<ushort>();
            _heatinPlatePwmTC2[3] = new List<ushort>();
            _heatinPlatePwmTC2[4] = new List<ushort>();
            _heatinPlatePwmTC2[5] = new List<ushort>();

            // Three zeros each, so OnTick can assign indexes 0 to 2 without adding.
            _currentStepsCountTC1 = new ObservableCollection<ushort>() { 0, 0, 0 };
            _currentStepsCountTC2 = new ObservableCollection<ushort>() { 0, 0, 0 };
            _totalStepsCountTC1 = new ObservableCollection<ushort>() { 0, 0, 0 };
            _totalStepsCountTC2 = new ObservableCollection<ushort>() { 0, 0, 0 };

            _globalCycleETA = new[] { "", "" };
            _textETA = new[] { "", "" };

            // Each slot gets a FileInfo for a path that does not exist, so the setters accept it
            // without parsing. This way, Exists checks in the launch logic never meet a null.
            XMLFilePartition1   = new FileInfo("/ ");
            XMLFileThermocycle1HP1  = new FileInfo("/ ");
            XMLFileThermocycle1HP2  = new FileInfo("/ ");
            XMLFileThermocycle1HP3  = new FileInfo("/ ");
            XMLFileRelease1     = new FileInfo("/ ");
            XMLFilePartition2   = new FileInfo("/ ");
            XMLFileThermocycle2HP1  = new FileInfo("/ ");
            XMLFileThermocycle2HP2  = new FileInfo("/ ");
            XMLFileThermocycle2HP3  = new FileInfo("/ ");
            XMLFileRelease2     = new FileInfo("/ ");

            try
            {
                // A failure to read lid statuses at construction is ignored, and OnTick refreshes
                // them later.
                LidStatuses = _communicationService.GetLidsStatuses().LidStatuses;
            }
            catch
            {
            }

            // The current connection state is applied before subscribing, so the disabled
            // thermocycler and the lock states are known from the start.
            OnConnectionChanged(_communicationService.IsMainServiceActive());
            // The same three handlers are removed in Dispose.
            _communicationService.ConnectionChanged       += OnConnectionChanged;
            _communicationService.MainServiceStatusChanged += OnMainServiceStatusChanged;
            _communicationService.RoboticChanged += OnRoboticChanged;
        }

        /// <summary>
        /// Only the three service events are detached here; the timer handler is managed by
        /// UnsubscribeToGlobalTimer.
        /// </summary>
        public void Dispose()
        {
            _communicationService.ConnectionChanged        -= OnConnectionChanged;
            _communicationService.MainServiceStatusChanged -= OnMainServiceStatusChanged;
            _communicationService.RoboticChanged -= OnRoboticChanged;
        }

        /// <summary>
        /// The chart is filled with DURATION_SIZE zeros so OnTick can assign slots by index without
        /// adding.
        /// </summary>
        private static ChartValues<int> CreateChartValues()
        {
            var chartValues = new ChartValues<int>();
            for (var index = 0
                ; index < DURATION_SIZE
                ; index++)
            {
                chartValues.Add(0);
            }

            return chartValues;
        }

        /// <summary>
        /// Refreshes the lid-lock toggles and the offsets each time the view is shown, since they
        /// are not polled by OnTick.
        /// </summary>
        public void ViewIsDisplayed()
        {
            RefreshEVValues();
        }

        /// <summary>
        /// This reads the lid-lock valve state of each enabled thermocycler and its offsets. A null
        /// state is treated as a command still in progress, which keeps the toggle disabled. When
        /// the main service is inactive, both locks are shown as released.
        /// </summary>
        private void RefreshEVValues()
        {
            if (IsMainServiceActived)
            {
                try
                {
                    // Each thermocycler has its own try block, so a failure on TC1 does not skip
                    // TC2.
                    if(_disabledThermo is not ThermoID.TC1)
                    {
                        // A non-null state means the valve state was read, a null one that a
                        // command is still pending.
                        var state = _communicationService.GetElectrovalveThermocycler(ThermoID.TC1);

                        if (state != null)
                        {
                            _lidLockThermocyclerCdeInProgress[0] = false;
                            _toggleLidLockThermocyclerCde[0].RaiseCanExecuteChanged();
                            // The flag is cleared before UpdateLidLockThermocycler because the
                            // LidLockThermocycler1 setter ignores writes while the flag is set; in
                            // the reverse order the read-back state would be dropped.
                            UpdateLidLockThermocycler(ThermoID.TC1, state.Value);
                        }
                        else
                        {
                            _lidLockThermocyclerCdeInProgress[0] = true;
                            _toggleLidLockThermocyclerCde[0].RaiseCanExecuteChanged();
                        }

                        // The offsets are read inside the same try, so an offsets failure is
                        // reported under RefreshEVValues as well, after the lock state has already
                        // been applied.
                        UpdateOffsetsTemperature(ThermoID.TC1);
                    }
                }
                catch (Exception e)
                {
                    ExceptionListener.ManageException(e, nameof(RefreshEVValues));
                }

                try
                {
                    if (_disabledThermo is not ThermoID.TC2)
                    {
                        var state = _communicationService.GetElectrovalveThermocycler(ThermoID.TC2);

                        if (state != null)
                        {
                            _lidLockThermocyclerCdeInProgress[1] = false;
                            _toggleLidLockThermocyclerCde[1].RaiseCanExecuteChanged();
                            UpdateLidLockThermocycler(ThermoID.TC2, state.Value);
                        }
                        else
                        {
                            _lidLockThermocyclerCdeInProgress[1] = true;
                            _toggleLidLockThermocyclerCde[1].RaiseCanExecuteChanged();
                        }

                        UpdateOffsetsTemperature(ThermoID.TC2);
                    }
                }
                catch (Exception e)
                {
                    ExceptionListener.ManageException(e, nameof(RefreshEVValues));
                }
            }
            else
            {
                // The in-progress flags are not touched here, so a setter whose flag is still set
                // ignores this false.
                UpdateLidLockThermocycler(ThermoID.TC1, false);
                UpdateLidLockThermocycler(ThermoID.TC2, false);
            }
        }

        /// <summary>
        /// Offsets come as six values in the order HP1 S1, HP1 S2, HP2 S1, HP2 S2, HP3 S1, HP3 S2.
        /// </summary>
        private void UpdateOffsetsTemperature(ThermoID thermo)
        {
            // Values must hold at least six entries, in HP1 S1 to HP3 S2 order; any thermo other
            // than TC1 fills the TC2 properties.
            if (IsMainServiceActived)
            {
                var offsets = _communicationService.GetOffsetsTemperature(thermo);

                if (thermo == ThermoID.TC1)
                {
                    OffsetTemperatureTC1HP1S1 = offsets.Values[0];
                    OffsetTemperatureTC1HP1S2 = offsets.Values[1];
                    OffsetTemperatureTC1HP2S1 = offsets.Values[2];
                    OffsetTemperatureTC1HP2S2 = offsets.Values[3];
                    OffsetTemperatureTC1HP3S1 = offsets.Values[4];
                    OffsetTemperatureTC1HP3S2 = offsets.Values[5];
                }
                else
                {
                    OffsetTemperatureTC2HP1S1 = offsets.Values[0];
                    OffsetTemperatureTC2HP1S2 = offsets.Values[1];
                    OffsetTemperatureTC2HP2S1 = offsets.Values[2];
                    OffsetTemperatureTC2HP2S2 = offsets.Values[3];
                    OffsetTemperatureTC2HP3S1 = offsets.Values[4];
                    OffsetTemperatureTC2HP3S2 = offsets.Values[5];
                }
            }
        }

        /// <summary>
        /// Goes through the property setters so the in-progress rule still applies.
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
        /// Launch needs an enabled thermocycler, an active main service, no running cycle and at
        /// least one selected XML file that exists.
        /// </summary>
        private bool CanExecuteSendLaunchTC1()
            => _disabledThermo is not ThermoID.TC1 &&
               _communicationService.IsMainServiceActive() && CyclingStatus1 == ThermocyclingStatus.Stopped
               && (_xmlFilePartition[0].Exists ||
                   _xmlFileThermocycleHP1[0].Exists ||
                   _xmlFileThermocycleHP2[0].Exists ||
                   _xmlFileThermocycleHP3[0].Exists ||
                   _xmlFileRelease[0].Exists)
            ;

        /// <summary>
        /// Same rule as for TC1, on slot 1 of each file array. FileInfo.Exists returns the state
        /// cached when the object first read it unless Refresh is called, and no Refresh is called
        /// here.
        /// </summary>
        private bool CanExecuteSendLaunchTC2()
            => _disabledThermo is not ThermoID.TC2 &&
               _communicationService.IsMainServiceActive() && CyclingStatus2 == ThermocyclingStatus.Stopped
               && (_xmlFilePartition[1].Exists ||
                   _xmlFileThermocycleHP1[1].Exists ||
                   _xmlFileThermocycleHP2[1].Exists ||
                   _xmlFileThermocycleHP3[1].Exists ||
                   _xmlFileRelease[1].Exists)
            ;

        /// <summary>
        /// ExecuteLaunch and ExecuteStop repeat the disabled check themselves.
        /// </summary>
        private void ExecuteLaunchTC1()
            => ExecuteLaunch(ThermoID.TC1);

        private void ExecuteLaunchTC2()
            => ExecuteLaunch(ThermoID.TC2);

        /// <summary>
        /// Stop is offered in any cycle status other than Stopped.
        /// </summary>
        private bool CanExecuteSendStopTC1()
            => _disabledThermo is not ThermoID.TC1 &&
               _communicationService.IsMainServiceActive() && CyclingStatus1 != ThermocyclingStatus.Stopped;

        private bool CanExecuteSendStopTC2()
            => _disabledThermo is not ThermoID.TC2 &&
               _communicationService.IsMainServiceActive() && CyclingStatus2 != ThermocyclingStatus.Stopped;

        private void ExecuteStopTC1()
            => ExecuteStop(ThermoID.TC1);

        private void ExecuteStopTC2()
            => ExecuteStop(ThermoID.TC2);

        /// <summary>
        /// thermoPid has two characters: a thermocycler digit ('0' or '1') and a PID digit ('1' to
        /// '6'). For example, "03" means TC1, HP2 S1, and "13" TC2, HP2 S1.
        /// </summary>
        private void ExecuteStartPeltierRegulation(string thermoPid)
        {
            try
            {
                if (!string.IsNullOrEmpty(thermoPid) && thermoPid.Length == 2)
                {
                    // Convert.ToInt32 on a char gives its character code, so subtracting '0'
                    // yields the digit, for example '1' (49) minus '0' (48) gives 1.
                    var thermo = (Convert.ToInt32(thermoPid[0]) - Convert.ToInt32('0'));

                    // Casting a null _disabledThermo to int? gives null, and an int never equals a
                    // null int?, so nothing is skipped when no thermocycler is disabled.
                    if (thermo == (int?) _disabledThermo)
                    {
                        return;
                    }

                    var pid = Convert.ToInt32(thermoPid[1]) - Convert.ToInt32('0');

                    // The setpoint text index is 6 * thermo + pid - 1. For example, "03" gives
                    // index 2, and "14" gives 6 + 4 - 1, which is 9.
                    if (TemperatureSetPoint[6 * thermo + pid - 1] == null || !Conversions.TryParseStrToFloat(TemperatureSetPoint[6 * thermo + pid - 1], out var temperature))
                    {
                        // A null or unparsable setpoint text stops here without sending anything.
                        _informationBar.Enqueue("Temperature is incorrect");

                        return;
                    }

                    // Zero is accepted; only values below zero are rejected.
                    if (temperature < 0)
                    {
                        _informationBar.Enqueue("Temperature can't be negative!");

                        return;
                    }

                    // The setpoint is sent before regulation is turned on, so regulation starts
                    // with the new target.
                    _communicationService.SetTemperature((ThermoID) thermo, thermoPid[1], temperature);
                    // The PID is passed as the digit character itself, not as the converted
                    // number.
                    _communicationService.SetPIDRegulation((ThermoID)thermo, thermoPid[1], true);
                }
            }
            catch (Exception e)
            {
                // A PID digit outside the range can push the index past the twelve entries, for
                // example "17" gives 6 + 7 - 1 = 12, and the resulting exception is reported here.
                ExceptionListener.ManageException(e, nameof(ExecuteStartPeltierRegulation));
            }
        }


        /// <summary>
        /// Stopping needs no setpoint, so only the thermocycler digit is converted.
        /// </summary>
        private void ExecuteStopPeltierRegulation(string thermoPid)
        {
            try
            {
                if (!string.IsNullOrEmpty(thermoPid) && thermoPid.Length == 2)
                {
                    var thermo = (Convert.ToInt32(thermoPid[0]) - Convert.ToInt32('0'));

                    if (thermo == (int?) _disabledThermo)
                    {
                        return;
                    }

                    // Sends the PID digit character as given; the second character is not
                    // range-checked before the call.
                    _communicationService.SetPIDRegulation((ThermoID)thermo, thermoPid[1], false);
                }
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteStopPeltierRegulation));
            }
        }

        /// <summary>
        /// Only the first character is read here, and the disabled-thermocycler check is the only
        /// condition.
        /// </summary>
        private bool CanExecuteStartPeltierRegulation(string thermoPid)
        {
            var thermo = (Convert.ToInt32(thermoPid[0]) - Convert.ToInt32('0'));
            return thermo != (int?) _disabledThermo;
        }

        private bool CanExecuteStopPeltierRegulation(string thermoPid)
        {
            var thermo = (Convert.ToInt32(thermoPid[0]) - Convert.ToInt32('0'));

            // PID digits map to [plate, sensor] in pairs: '1' and '2' map to HP1, '3' and '4' to
            // HP2, '5' and '6' to HP3. Any other digit leaves the command enabled.
            var isEnabled = thermoPid[1] switch
            {
                '1' => _peltierStatus[thermo, 0, 0] == PeltierStatus.NotActivated,
                '2' => _peltierStatus[thermo, 0, 1] == PeltierStatus.NotActivated,
                '3' => _peltierStatus[thermo, 1, 0] == PeltierStatus.NotActivated,
                '4' => _peltierStatus[thermo, 1, 1] == PeltierStatus.NotActivated,
                '5' => _peltierStatus[thermo, 2, 0] == PeltierStatus.NotActivated,
                '6' => _peltierStatus[thermo, 2, 1] == PeltierStatus.NotActivated,
                _ => false,
            };

            // Stop is allowed only while the Peltier element for that PID is not Off.
            return !isEnabled;
        }

        /// <summary>
        /// Deactivate needs the fan On and Activate needs it Off, so only one of the two is enabled
        /// at a time for a given fan.
        /// </summary>
        private bool CanExecuteDeactivateFan(string fanSelected) => CanExecuteStartFan(fanSelected, FanStatus.On);
        private bool CanExecuteActivateFan(string fanSelected) => CanExecuteStartFan(fanSelected, FanStatus.Off);

        /// <summary>
        /// fanSelected is "1" or "2", and the thermocycler index is the number minus 1. The command
        /// is allowed only when the fan is in the given state, so Activate needs Off and Deactivate
        /// needs On.
        /// </summary>
        private bool CanExecuteStartFan(string fanSelected, FanStatus stateFanForExecution)
        {
            if (string.IsNullOrEmpty(fanSelected))
            {
                return false;
            }

            // Convert.ToInt32 parses the decimal text, so "1" gives 1 and "2" gives 2.
            var fanNumber = (int?)Convert.ToInt32(fanSelected);
            if (!fanNumber.HasValue)
            {
                return false;
            }

            // Fan number 1 belongs to thermocycler index 0 and 2 to index 1, hence the minus one.
            if (fanNumber.Value - 1 == (int?) _disabledThermo)
            {
                return false;
            }

            if (fanNumber.Value == 1)
            {
                return _communicationService.IsMainServiceActive() && FanStatusTC1 == stateFanForExecution;
            }

            // Any number other than 1 or 2 leaves the command disabled.
            return fanNumber.Value == 2 && _communicationService.IsMainServiceActive() && FanStatusTC2 == stateFanForExecution;
        }

        /// <summary>
        /// Repeats the parameter checks of CanExecuteStartFan, without the fan-state condition,
        /// before calling the service.
        /// </summary>
        private void StartFan(string fanSelected, bool activate)
        {
            try
            {
                if (string.IsNullOrEmpty(fanSelected))
                {
                    return;
                }

                var fanNumber  = (int?) Convert.ToInt32(fanSelected);
                if (!fanNumber.HasValue)
                {
                    return;
                }

                if (fanNumber.Value - 1 == (int?) _disabledThermo)
                {
                    return;
                }

                // Numbers other than 1 and 2 send nothing.
                if (fanNumber.Value == 1)
                {
                    _communicationService.ActivateFan(ThermoID.TC1, activate);
                }
                else if (fanNumber.Value == 2)
                {
                    _communicationService.ActivateFan(ThermoID.TC2, activate);
                }
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(StartFan));
            }
        }

        private void ExecuteFanActivation(string fanSelected)
        {
            StartFan(fanSelected, true);
        }

        private void ExecuteFanDeactivation(string fanSelected)
        {
            StartFan(fanSelected, false);
        }

        /// <summary>
        /// lidSelected is "1" or "2". A lid is moved only while the other lid is not Opened.
        /// Otherwise a ManagedException is thrown and passed to the exception listener.
        /// </summary>
        private void ExecuteThermocyclerLidOpening(string lidSelected)
        {
            try
            {
                // Convert.ToInt32 on a null string returns 0, which the null check below then
                // rejects.
                var id = (int?) Convert.ToInt32(lidSelected);

                if (lidSelected != null && id.HasValue)
                {
                    if (id.Value - 1 == (int?) _disabledThermo)
                    {
                        return;
                    }

                    var command = LidRequest.Open;
                    if (id.Value == 1)
                    {
                        // Lid 1 is refused while lid 2 reports NotClosed; the ManagedException
                        // goes to the catch below, which reports it through the exception
                        // listener.
                        if (Thermocycler2LidStatus == LidStatus.NotClosed)
                        {
                            throw new ManagedException("Impossible to open or close the lid because the other lid is not closed");
                        }

                        // Requested in Blocking mode, unlike the lid lock, which uses Nonblocking
                        // and polls.
                        _communicationService.MoveLid(ThermoID.TC1, command, CallingMode.Blocking);
                    }
                    else
                    {
                        // Any id other than 1 is treated as lid 2.
                        if (Thermocycler1LidStatus == LidStatus.NotClosed)
                        {
                            throw new ManagedException("Impossible to open or close the lid because the other lid is not closed");
                        }

                        _communicationService.MoveLid(ThermoID.TC2, command, CallingMode.Blocking);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteThermocyclerLidOpening));
            }
        }

        /// <summary>
        /// Same checks as ExecuteThermocyclerLidOpening; only the request sent differs.
        /// </summary>
        private void ExecuteThermocyclerLidClosing(string lidSelected)
        {
            try
            {
                var id = (int?) Convert.ToInt32(lidSelected);

                if (lidSelected != null && id.HasValue)
                {
                    if (id.Value - 1 == (int?) _disabledThermo)
                    {
                        return;
                    }

                    var command = LidRequest.Close;
                    if (id.Value == 1)
                    {
                        if (Thermocycler2LidStatus == LidStatus.NotClosed)
                        {
                            throw new ManagedException("Impossible to open or close the lid because the other lid is not closed");
                        }

                        _communicationService.MoveLid(ThermoID.TC1, command, CallingMode.Blocking);
                    }
                    else
                    {
                        if (Thermocycler1LidStatus == LidStatus.NotClosed)
                        {
                            throw new ManagedException("Impossible to open or close the lid because the other lid is not closed");
                        }

                        _communicationService.MoveLid(ThermoID.TC2, command, CallingMode.Blocking);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteThermocyclerLidClosing));
            }
        }

        /// <summary>
        /// Lid positions are not checked here; the rule about the other lid is enforced only when
        /// the command runs.
        /// </summary>
        private bool CanExecuteThermocyclerLidOpening(string lidSelected)
        {
            var id = (int?) Convert.ToInt32(lidSelected);

            if (id.HasValue)
            {
                if (id.Value - 1 == (int?) _disabledThermo)
                {
                    return false;
                }
            }

            return _communicationService.IsMainServiceActive();
        }

        /// <summary>
        /// Same rule as CanExecuteThermocyclerLidOpening.
        /// </summary>
        private bool CanExecuteThermocyclerLidClosing(string lidSelected)
        {
            var id = (int?) Convert.ToInt32(lidSelected);

            if (id.HasValue)
            {
                if (id.Value - 1 == (int?) _disabledThermo)
                {
                    return false;
                }
            }

            return _communicationService.IsMainServiceActive();
        }

        /// <summary>
        /// This runs on a worker thread. It blocks the toggle command, sends the lock request, then
        /// polls every 200 ms until the status is no longer Waiting. The polling has no time limit.
        /// </summary>
        private void ExecuteLidLockThermocycler(ThermoID thermo, bool lidLockValue)
        {
            // The ThermoID is lifted to ThermoID? for the comparison, which is false when nothing
            // is disabled.
            if (thermo == _disabledThermo)
            {
                return;
            }

            var resultCmdOk = false;

            // While this flag is set, the toggle command is disabled and LidLockThermocycler
            // setters ignore updates, so polling cannot overwrite the value the user just set.
            _lidLockThermocyclerCdeInProgress[(int)thermo] = true;
            _toggleLidLockThermocyclerCde[(int)thermo].RaiseCanExecuteChanged();

            Trace.TraceInformation($"UserAction - Electrovalve thermocycler {thermo}, request : {lidLockValue}");

            try
            {
                // When the first answer already carries a final status, the polling loop is
                // skipped and that status is checked directly.
                var resultRobotic = _communicationService.ThermocyclerLidLock(thermo, lidLockValue, CallingMode.Nonblocking);

                if (resultRobotic.StatusCmd == RoboticStatusCmd.CmdInProgress)
                {
                    while (true)
                    {
                        Task.Delay(200).Wait();

                        // Each poll passes the previous result back, so the service can follow the
                        // same command.
                        resultRobotic = _communicationService.CheckThermoCmdStatus(resultRobotic, thermo);
                        resultCmdOk   = resultRobotic.StatusCmd != RoboticStatusCmd.CmdInProgress;

                        if (resultCmdOk)
                        {
                            break;
                        }
                    }
                }

                // Any final status other than Done is logged and thrown. The continuation in the
                // caller reports the exception.
                if (resultRobotic.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
                {
                    // The message carries the final status and the error text returned by the
                    // device.
                    var msg = $"UserAction error - Lid lock thermocycler {thermo}, {nameof(ExecuteLidLockThermocycler)} error code : {resultRobotic.StatusCmd}{Environment.NewLine}{resultRobotic.ErrorMessage}";
                    Trace.TraceInformation(msg);
                    throw new Exception(msg);
                }
            }
            finally
            {
                // This always rereads the valve state, which clears the in-progress flag and
                // re-enables the toggle. If the state cannot be read, the flag stays set.
                RefreshEVValues();
            }
        }

        /// <summary>
        /// The work runs on the thread pool through Task.Run, so the polling delay does not block
        /// the caller.
        /// </summary>
        private void ExecuteLidLockThermocycler1()
        {
            if (_disabledThermo is ThermoID.TC1)
            {
                return;
            }

            // The current bound value is sent as the requested lock state.
            Task.Run(() => ExecuteLidLockThermocycler(ThermoID.TC1, LidLockThermocycler1))
                .ContinueWith(// Manage thrown exceptions inside the task
                    t =>
                    {
                        // The lock on _communicationService serialises reporting with other users
                        // of that lock.
                        lock (_communicationService)
                        {
                            // The faulted task itself is passed, not its unwrapped exception.
                            ExceptionListener.ManageException(t, nameof(ExecuteLidLockThermocycler1));
                        }
                    },
                    TaskContinuationOptions.OnlyOnFaulted);    // Treat only exceptions
        }

        /// <summary>
        /// Same flow as ExecuteLidLockThermocycler1, for TC2.
        /// </summary>
        private void ExecuteLidLockThermocycler2()
        {
            if (_disabledThermo == ThermoID.TC2)
            {
                return;
            }

            Task.Run(() => ExecuteLidLockThermocycler(ThermoID.TC2, LidLockThermocycler2))
                .ContinueWith(// Manage thrown exceptions inside the task
                    t =>
                    {
                        lock (_communicationService)
                        {
                            ExceptionListener.ManageException(t, nameof(ExecuteLidLockThermocycler2));
                        }
                    },
                    TaskContinuationOptions.OnlyOnFaulted);    // Treat only exceptions
        }

        /// <summary>
        /// Disabled while the in-progress flag is set, which covers both a running command and an
        /// unreadable valve state.
        /// </summary>
        private bool CanExecuteLidLockThermocycler1()
        {
            if(_disabledThermo == ThermoID.TC1)
            {
                return false;
            }

            return _communicationService.IsMainServiceActive() && !_lidLockThermocyclerCdeInProgress[0];
        }

        private bool CanExecuteLidLockThermocycler2()
        {
            if (_disabledThermo == ThermoID.TC2)
            {
                return false;
            }

            return _communicationService.IsMainServiceActive() && !_lidLockThermocyclerCdeInProgress[1];
        }

        /// <summary>
        /// The parameter is ignored; only the service state matters.
        /// </summary>
        private bool CanExecuteOffsetsTemperature(string arg)
        {
            return _communicationService.IsMainServiceActive();
        }

        /// <summary>
        /// The six offsets are sent in the same order in which UpdateOffsetsTemperature reads them.
        /// </summary>
        private void ExecuteSaveOffsetsTemperature(string thermoSelected)
        {
            try
            {
                // Numbers other than 1 and 2 return early, before any message.
                if (int.TryParse(thermoSelected, out var thermoSelectedInt))
                {
                    ThermoID thermoID;
                    float[] offsets;

                    if (thermoSelectedInt == 1)
                    {
                        thermoID = ThermoID.TC1;
                        offsets = new[]
                            {
                                OffsetTemperatureTC1HP1S1, OffsetTemperatureTC1HP1S2, OffsetTemperatureTC1HP2S1,
                                OffsetTemperatureTC1HP2S2, OffsetTemperatureTC1HP3S1, OffsetTemperatureTC1HP3S2
                            }
                            ;
                    }
                    else if (thermoSelectedInt == 2)
                    {
                        thermoID = ThermoID.TC2;
                        offsets = new[]
                            {
                                OffsetTemperatureTC2HP1S1, OffsetTemperatureTC2HP1S2, OffsetTemperatureTC2HP2S1,
                                OffsetTemperatureTC2HP2S2, OffsetTemperatureTC2HP3S1, OffsetTemperatureTC2HP3S2
                            }
                            ;
                    }
                    else
                    {
                        return;
                    }

                    // Six values, in the order UpdateOffsetsTemperature reads them.
                    var saveOffsets = new OffsetTCPoco
                    {
                        Values = offsets
                    };

                    _communicationService.SaveOffsetsTemperature(thermoID, saveOffsets);
                }

                _informationBar.Enqueue("Save offsets temperature succeeds!");
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteSaveOffsetsTemperature));
            }
        }

        /// <summary>
        /// Sends a reset for the chosen thermocycler and reads the offsets back.
        /// </summary>
        private void ExecuteResetOffsetsTemperature(string thermoSelected)
        {
            try
            {
                if (int.TryParse(thermoSelected, out var thermoSelectedInt))
                {
                    ThermoID thermoID;

                    if (thermoSelectedInt == 1)
                    {
                        thermoID = ThermoID.TC1;
                    }
                    else if (thermoSelectedInt == 2)
                    {
                        thermoID = ThermoID.TC2;
                    }
                    else
                    {
                        return;
                    }

                    _communicationService.ResetOffsetsTemperature(thermoID);
                    // After a reset, the offsets are read back, so the fields show what the device
                    // now holds.
                    UpdateOffsetsTemperature(thermoID);
                }

                _informationBar.Enqueue("Reset offsets temperature done!");
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteResetOffsetsTemperature));
            }
        }

        /// <summary>
        /// The service reads the file; the fields are then refreshed from the device, which does
        /// nothing when the main service is inactive.
        /// </summary>
        public void ImportOffsetsTemperature(ThermoID thermoID, string fullName)
        {
            try
            {
                _communicationService.ImportOffsetsTemperature(thermoID, fullName);

                UpdateOffsetsTemperature(thermoID);
                _informationBar.Enqueue("Import offsets temperature succeed!");
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ImportOffsetsTemperature));
            }
        }
        
        /// <summary>
        /// The offsets shown on screen are exported, which may include edits that were never saved.
        /// </summary>
        public void ExportOffsetsTemperature(ThermoID thermoID, string fullName)
        {
            try
            {
                float[] offsets;

                if (thermoID == ThermoID.TC1)
                {
                    offsets = new[]
                        {
                            OffsetTemperatureTC1HP1S1, OffsetTemperatureTC1HP1S2, OffsetTemperatureTC1HP2S1,
                            OffsetTemperatureTC1HP2S2, OffsetTemperatureTC1HP3S1, OffsetTemperatureTC1HP3S2
                        }
                        ;
                }
                else
                {
                    // Any thermoID other than TC1 exports the TC2 values.
                    offsets = new[]
                        {
                            OffsetTemperatureTC2HP1S1, OffsetTemperatureTC2HP1S2, OffsetTemperatureTC2HP2S1,
                            OffsetTemperatureTC2HP2S2, OffsetTemperatureTC2HP3S1, OffsetTemperatureTC2HP3S2
                        }
                        ;
                }

                var saveOffsets = new OffsetTCPoco
                {
                    Values = offsets
                };

                _communicationService.ExportOffsetsTemperature(thermoID, saveOffsets, fullName);
                _informationBar.Enqueue("Export offsets temperature succeed!");
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExportOffsetsTemperature));
            }
        }

        /// <summary>
        /// GetRoboticPoco parses the files again; a file that fails to parse gives a null cycle,
        /// which is still sent with the rest.
        /// </summary>
        private void ExecuteLaunch(ThermoID thermo)
        {
            if (thermo == _disabledThermo)
            {
                return;
            }

            try
            {
                _communicationService.StartThermoCycle(GetRoboticPoco(thermo));
                Trace.TraceInformation($"UserAction - Start thermocycle on thermocycler {thermo}");
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteLaunch));
            }
        }

        /// <summary>
        /// Sends the full poco, programs included, even though the request only stops the cycle.
        /// </summary>
        private void ExecuteStop(ThermoID thermo)
        {
            if (thermo == _disabledThermo)
            {
                return;
            }

            try
            {
                _communicationService.StopThermoCycle(GetRoboticPoco(thermo));
                Trace.TraceInformation($"UserAction - Stop thermocycle on thermocycler {thermo}");
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteStop));
            }
        }

        /// <summary>
        /// This clears the recorded data and the chart of the selected tab. Resetting the start
        /// date makes the next sample's duration start again from 0.
        /// </summary>
        private void ExecuteClear()
        {
            if (_selectedIndex == (int?) _disabledThermo)
            {
                return;
            }

            if (_selectedIndex == 0)
            {
                // The lock is shared with OnTick and ExecuteSave, so a clear never interleaves
                // with an append and the lists stay the same length.
                lock (_lock)
                {
                    _datePointsTC1.Clear();
                    _pressurePointsTC1.Clear();
                    foreach (var kvp in _thermocyclingPointsTC1)
                    {
                        kvp.Value.Clear();
                    }

                    foreach (var series in SeriesPressureTC1)
                    {
                        // The series get fresh zero-filled values, so the chart slots can still be
                        // written by index.
                        series.Values = CreateChartValues();
                    }

                    foreach (var series in SeriesTemperatureTC1)
                    {
                        series.Values = CreateChartValues();
                    }

                    foreach (var kvp in _heatinPlatePwmTC1)
                    {
                        kvp.Value.Clear();
                    }

                    // Resetting the start date makes the next sample's duration begin from 0.
                    _startDateTC1 = null;
                }
            }
            else
            {
                lock (_lock)
                {
                    _datePointsTC2.Clear();
                    _pressurePointsTC2.Clear();
                    foreach (var kvp in _thermocyclingPointsTC2)
                    {
                        kvp.Value.Clear();
                    }

                    foreach (var series in SeriesPressureTC2)
                    {
                        series.Values = CreateChartValues();
                    }

                    foreach (var series in SeriesTemperatureTC2)
                    {
                        series.Values = CreateChartValues();
                    }

                    foreach (var kvp in _heatinPlatePwmTC2)
                    {
                        kvp.Value.Clear();
                    }

                    _startDateTC2 = null;
                }
            }

            _informationBar.Enqueue("Thermocycling recording is cleared.");
        }

        /// <summary>
        /// Starting again while recording is already on does nothing, so the current start date is
        /// kept.
        /// </summary>
        private void ExecuteStart()
        {
            if (_selectedIndex == (int?) _disabledThermo)
            {
                return;
            }

            // Only the flag and colour change here; the first sample and the start date are set by
            // the next OnTick.
            if (_selectedIndex == 0)
            {
                if (_saveThermocyclingTC1)
                {
                    return;
                }

                _saveThermocyclingTC1 = true;
                SaveThermocyclingColorTC1 = Colors.Green;
            }
            else
            {
                if (_saveThermocyclingTC2)
                {
                    return;
                }

                _saveThermocyclingTC2 = true;
                SaveThermocyclingColorTC2 = Colors.Green;
            }

            _informationBar.Enqueue("Thermocycling recording is started.");
        }

        private void ExecuteStop()
        {
            if (_selectedIndex == (int?) _disabledThermo)
            {
                return;
            }

            // Recorded data is kept; a later Start appends to it and keeps the start date, so
            // durations include the pause.
            if (_selectedIndex == 0)
            {
                if (!_saveThermocyclingTC1)
                {
                    return;
                }

                _saveThermocyclingTC1 = false;
                SaveThermocyclingColorTC1 = Colors.Gray;
            }
            else
            {
                if (!_saveThermocyclingTC2)
                {
                    return;
                }

                _saveThermocyclingTC2 = false;
                SaveThermocyclingColorTC2 = Colors.Gray;
            }

            _informationBar.Enqueue("Thermocycling recording is stopped.");
        }

        /// <summary>
        /// This exports the selected thermocycler's recording as CSV. Recording is paused while the
        /// dialog is open, and the colour turns orange if it was running. Afterwards the previous
        /// recording state is restored, whether or not the user saved.
        /// </summary>
        private void ExecuteSave()
        {
            if (_selectedIndex == (int?)_disabledThermo)
            {
                return;
            }

            // Suggests a name with the tab number and the current local time in yyyy_MM_dd_HH_mm
            // form.
            var fileName = $"Thermocycling_TC{(_selectedIndex == 0 ? '1' : '2')}_{DateTime.Now:yyyy_MM_dd_HH_mm}.csv";
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Comma-separated values file (*.csv)|*.csv",
                FileName = fileName
            };

            // Holds the recording state as it was before the dialog, so it can be restored
            // afterwards.
            bool saveThermocycling;
            if (_selectedIndex == 0)
            {
                saveThermocycling         = _saveThermocyclingTC1;
                // _saveThermocyclingTC1 is cleared before the dialog so OnTick stops adding
                // samples while the lists are being exported.
                _saveThermocyclingTC1     = false;
                SaveThermocyclingColorTC1 = saveThermocycling ? Colors.Orange : Colors.Gray;
            }
            else
            {
                saveThermocycling         = _saveThermocyclingTC2;
                _saveThermocyclingTC2     = false;
                SaveThermocyclingColorTC2 = saveThermocycling ? Colors.Orange : Colors.Gray;
            }

            try
            {
                // ShowDialog returns a nullable bool; only true writes a file, and a cancel leaves
                // everything untouched.
                if (saveFileDialog.ShowDialog() == true)
                {
                    // The lock is held while rows are built and written, so OnTick cannot append
                    // in between.
                    lock (_lock)
                    {
                        if (_selectedIndex == 0)
                        {
                            var datesAndValues = new List<string>
                            {
                                "Time" +
                                ";TC1 Pressure setpoint (mbar)" +
                                ";TC1 pressure (mbar)" +
                                ";TC1 HP1 setpoint (°C)" +
                                ";TC1 HP1 T1 (°C)" +
                                ";TC1 HP1 PWM1 (‰)" +
                                ";TC1 HP1 T2 (°C)" +
                                ";TC1 HP1 PWM2 (‰)" +
                                ";TC1 HP2 setpoint (°C)" +
                                ";TC1 HP2 T1 (°C)" +
                                ";TC1 HP2 PWM1 (‰)" +
                                ";TC1 HP2 T2 (°C)" +
                                ";TC1 HP2 PWM2 (‰)" +
                                ";TC1 HP3 setpoint (°C)" +
                                ";TC1 HP3 T1 (°C)" +
                                ";TC1 HP3 PWM1 (‰)" +
                                ";TC1 HP3 T2 (°C)" +
                                ";TC1 HP3 PWM2 (‰)" +
                                ";Heatsink (°C)" +
                                ";",
                            };

                            // Each row contains the time in tenths of a second, the pressure setpoint,
                            // the pressure, then for each plate its setpoint, T1, PWM1, T2 and PWM2,
                            // and finally the heatsink. This matches the header columns.
                            for (var index = 0; index < _datePointsTC1.Count; index++)
                            {
                                // The setpoint is a uint formatted with 0.0, so 950 becomes
                                // "950.0"; the pressure float is rounded to one decimal, so
                                // 1013.27 becomes "1013.3".
                                var value = $"{_pressurePointsTC1[index].Item2:0.0};";
                                value += $"{_pressurePointsTC1[index].Item1:0.0};";
                                // Loops over all seven temperature keys, 0 to 6, reading entry
                                // index of each list.
                                for (var id = 0; id < _thermocyclingPointsTC1.Count; id++)
                                {
                                    // Only keys 0, 2 and 4 write a setpoint column, one per plate. Key
                                    // 6 (the heatsink) writes only its temperature and has no PWM
                                    // column.
                                    if (id == 0 || id == 2 || id == 4)
                                    {
                                        // The format " 0.0" puts a literal space before the
                                        // number, so 25.349 becomes " 25.3".
                                        value += $"{_thermocyclingPointsTC1[id][index].Item2: 0.0};";
                                    }

                                    value += $"{_thermocyclingPointsTC1[id][index].Item1: 0.0};";

                                    if (id < 6)
                                    {
                                        // PWM values are written as raw integers, without
                                        // formatting.
                                        value += $"{_heatinPlatePwmTC1[id][index]};";
                                    }
                                }

                                // The Time column holds Item2, the elapsed tenths of a second, for
                                // example 123 for 12.3 s.
                                datesAndValues.Add($"{_datePointsTC1[index].Item2};{value}");
                            }

                            // Any existing file at the chosen path is overwritten.
                            File.WriteAllLines(saveFileDialog.FileName, datesAndValues, System.Text.Encoding.UTF8);
                        }
                        else
                        {
                            // Same layout as the TC1 export, with TC2 labels and lists.
                            var datesAndValues = new List<string>
                            {
                                "Time" +
                                ";TC2 Pressure setpoint (mbar)" +
                                ";TC2 pressure (mbar)" +
                                ";TC2 HP1 setpoint (°C)" +
                                ";TC2 HP1 T1 (°C)" +
                                ";TC2 HP1 PWM1 (‰)" +
                                ";TC2 HP1 T2 (°C)" +
                                ";TC2 HP1 PWM2 (‰)" +
                                ";TC2 HP2 setpoint (°C)" +
                                ";TC2 HP2 T1 (°C)" +
                                ";TC2 HP2 PWM1 (‰)" +
                                ";TC2 HP2 T2 (°C)" +
                                ";TC2 HP2 PWM2 (‰)" +
                                ";TC2 HP3 setpoint (°C)" +
                                ";TC2 HP3 T1 (°C)" +
                                ";TC2 HP3 PWM1 (‰)" +
                                ";TC2 HP3 T2 (°C)" +
                                ";TC2 HP3 PWM2 (‰)" +
                                ";Heatsink (°C)" +
                                ";",
                            };

                            for (var index = 0; index < _datePointsTC2.Count; index++)
                            {
                                var value = $"{_pressurePointsTC2[index].Item2:0.0};";
                                value += $"{_pressurePointsTC2[index].Item1:0.0};";
                                for (var id = 0; id < _thermocyclingPointsTC2.Count; id++)
                                {
                                    if (id == 0 || id == 2 || id == 4)
                                    {
                                        value += $"{_thermocyclingPointsTC2[id][index].Item2: 0.0};";
                                    }

                                    value += $"{_thermocyclingPointsTC2[id][index].Item1: 0.0};";

                                    if (id < 6)
                                    {
                                        value += $"{_heatinPlatePwmTC2[id][index]};";
                                    }
                                }

                                datesAndValues.Add($"{_datePointsTC2[index].Item2};{value}");
                            }

                            // Encoding.UTF8 writes a UTF-8 byte order mark before the text.
                            File.WriteAllLines(saveFileDialog.FileName, datesAndValues, System.Text.Encoding.UTF8);
                        }
                    }

                    // The message shows the suggested file name, not the path the user picked.
                    _informationBar.Enqueue("Thermocycling recording is saved in\n" + fileName + ".");
                }
            }
            catch (Exception e)
            {
                // Dialog or write errors are reported here, and the restore below still runs
                // because it sits outside the try.
                ExceptionListener.ManageException(e, nameof(ExecuteSave));
            }

            // Restores the pre-dialog recording state, whether or not a file was written.
            if (_selectedIndex == 0)
            {
                _saveThermocyclingTC1     = saveThermocycling;
                SaveThermocyclingColorTC1 = saveThermocycling ? Colors.Green : Colors.Gray;
            }
            else
            {
                _saveThermocyclingTC2     = saveThermocycling;
                SaveThermocyclingColorTC2 = saveThermocycling ? Colors.Green : Colors.Gray;
            }
        }

        /// <summary>
        /// The Clear, Start, Stop and Save commands are disabled only when the selected tab is the
        /// disabled thermocycler.
        /// </summary>
        private bool CanExecuteClearStartStopSave()
        {
            return _selectedIndex != (int?)_disabledThermo;
        }
        /// <summary>
        /// The XML files are parsed again at launch, so edits made on disk after selection are
        /// sent. A file that no longer exists leaves its slot null.
        /// </summary>
        private RoboticPoco GetRoboticPoco(ThermoID thermo)
        {
            if (thermo == _disabledThermo)
            {
                // For a disabled thermocycler, an empty poco is returned without reading any file.
                return new RoboticPoco();
            }

            // The three thermocycle slots stand for HP1, HP2 and HP3, in that order, and stay null
            // when no file exists.
            PressureCycle? partition = null;
            List<ThermoCycle> thermocycles = new List<ThermoCycle>() { null, null, null };
            PressureCycle? release = null;
            List<List<Step>> thermocyclesStepsList = new List<List<Step>>() { null, null, null };

            if (_xmlFilePartition[(int)thermo].Exists)
            {
                // On a parse error this stays null, and the poco is still built with the other
                // cycles.
                partition = ParseXMLPressure(_xmlFilePartition[(int)thermo]);
            }

            if (_xmlFileThermocycleHP1[(int)thermo].Exists)
            {
                (thermocycles[0], thermocyclesStepsList[0]) = ParseXMLThermo(_xmlFileThermocycleHP1[(int)thermo]);
            }

            if (_xmlFileThermocycleHP2[(int)thermo].Exists)
            {
                (thermocycles[1], thermocyclesStepsList[1]) = ParseXMLThermo(_xmlFileThermocycleHP2[(int)thermo]);
            }

            if (_xmlFileThermocycleHP3[(int)thermo].Exists)
            {
                (thermocycles[2], thermocyclesStepsList[2]) = ParseXMLThermo(_xmlFileThermocycleHP3[(int)thermo]);
            }

            if (_xmlFileRelease[(int)thermo].Exists)
            {
                release = ParseXMLPressure(_xmlFileRelease[(int)thermo]);
            }

            // Both step lists and programs are passed as three-slot lists, nulls included.
            return new RoboticPoco()
            {
                ThermoId = thermo,
                PartitionCycle = partition,
                ThermoCycles = thermocycles,
                ReleaseCycle = release,
                ThermoCyclesStepLists = thermocyclesStepsList
            };
        }

        /// <summary>
        /// A parse error is shown in the information bar and gives null instead of throwing.
        /// </summary>
        private PressureCycle? ParseXMLPressure(FileInfo fileInfo)
        {
            // A new parser is created on each call, so no state carries over between files.
            var parser = new ParserXML();
            try
            {
                var xmlContent = File.ReadAllText(fileInfo.FullName);
                parser.ParseXMLContentToPressureProgram(xmlContent);
                return parser.PressureProgram;
            }
            catch (Exception e)
            {
                _informationBar.Enqueue(e.Message);
            }

            return null;
        }

        /// <summary>
        /// Step conversion runs on the same parser after parsing, and on any error both results
        /// come back null.
        /// </summary>
        private (ThermoCycle?, List<Step>?) ParseXMLThermo(FileInfo fileInfo)
        {
            var parser = new ParserXML();
            try
            {
                var xmlContent = File.ReadAllText(fileInfo.FullName);
                parser.ParseXMLContentToThermocyclingProgram(xmlContent);

                return (parser.ThermocyclingProgram, parser.ConvertThermocyclingProgramToListOfStep());
            }
            catch (Exception e)
            {
                _informationBar.Enqueue(e.Message);
            }

            return (null, null);
        }

        /// <summary>
        /// Called on each successful tick, so the Launch buttons track the file slots.
        /// </summary>
        private void UpdateXMLSelected()
        {
            LaunchTC1.RaiseCanExecuteChanged();
            LaunchTC2.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// This runs on each global timer tick. It polls every reading, updates the bound
        /// properties and, while recording is on, appends samples and redraws the charts.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            // When the main service is inactive, nothing is polled and nothing is recorded.
            if (!_isMainServiceActived)
            {
                return;
            }

            // Collects the setpoints of this tick, keyed by PID character, for the recording
            // below.
            var setPointHP = new Dictionary<ThermoID, Dictionary<char, float>>
            {
                [ThermoID.TC1] = new Dictionary<char, float>(),
                [ThermoID.TC2] = new Dictionary<char, float>()
            };

            // A single try covers the whole tick: any exception ends the tick silently, so a
            // failed TC1 read also skips TC2, the step counts and the command refresh until the
            // next tick.
            try
            {
                _communicationService.UpdateStatesThermo();
                _communicationService.GetPressures();
                // Goes through the LidStatuses setter, so a null result keeps the previous
                // statuses.
                LidStatuses = _communicationService.GetLidsStatuses().LidStatuses;

                // When TC1 is disabled, its readings, colours and recording are left as they were.
                if (_disabledThermo is not ThermoID.TC1)
                {
                    
                    // Each GetPIDStatus call uses a PID number from '1' to '6', and the order is
                    // HP1 S1, HP1 S2, HP2 S1, HP2 S2, HP3 S1, HP3 S2. That is the same order as
                    // the offsets array and the _thermocyclingPointsTC1 keys 0 to 5.
                    var pidStatus = _communicationService.GetPIDStatus(ThermoID.TC1, '1');
                    TemperatureTC1HP1S1 = pidStatus.TemperaturePID;
                    StatusTC1HP1S1             = pidStatus.PeltierStatus;
                    var pwmHP1 = pidStatus.PWM;
                    setPointHP[ThermoID.TC1]['1'] = pidStatus.TemperaturSetPointPID;

                    pidStatus = _communicationService.GetPIDStatus(ThermoID.TC1, '2');
                    TemperatureTC1HP1S2 = pidStatus.TemperaturePID;
                    StatusTC1HP1S2             = pidStatus.PeltierStatus;
                    var pwmHP2 = pidStatus.PWM;
                    setPointHP[ThermoID.TC1]['2'] = pidStatus.TemperaturSetPointPID;

                    pidStatus = _communicationService.GetPIDStatus(ThermoID.TC1, '3');
                    TemperatureTC1HP2S1 = pidStatus.TemperaturePID;
                    StatusTC1HP2S1        = pidStatus.PeltierStatus;
                    var pwmHP3 = pidStatus.PWM;
                    setPointHP[ThermoID.TC1]['3'] = pidStatus.TemperaturSetPointPID;

                    pidStatus = _communicationService.GetPIDStatus(ThermoID.TC1, '4');
                    TemperatureTC1HP2S2 = pidStatus.TemperaturePID;
                    StatusTC1HP2S2        = pidStatus.PeltierStatus;
                    var pwmHP4 = pidStatus.PWM;
                    setPointHP[ThermoID.TC1]['4'] = pidStatus.TemperaturSetPointPID;

                    pidStatus = _communicationService.GetPIDStatus(ThermoID.TC1, '5');
                    TemperatureTC1HP3S1 = pidStatus.TemperaturePID;
                    StatusTC1HP3S1   = pidStatus.PeltierStatus;
                    var pwmHP5 = pidStatus.PWM;
                    setPointHP[ThermoID.TC1]['5'] = pidStatus.TemperaturSetPointPID;

                    pidStatus = _communicationService.GetPIDStatus(ThermoID.TC1, '6');
                    TemperatureTC1HP3S2 = pidStatus.TemperaturePID;
                    StatusTC1HP3S2        = pidStatus.PeltierStatus;
                    var pwmHP6 = pidStatus.PWM;
                    setPointHP[ThermoID.TC1]['6'] = pidStatus.TemperaturSetPointPID;

                    // IsThermalFuseInFault calls GetPIDStatus again, six more times for this
                    // thermocycler.
                    StatusTC1ThermalFuse        = IsThermalFuseInFault(ThermoID.TC1);
                    CurrentPressureThermocycler1 = _communicationService.ReadPressureThermocycler(ThermoID.TC1);
                    // The setpoint is kept only in a local and is used solely for the recorded
                    // sample.
                    var pressureSetpointTC1    = _communicationService.ReadPressureSetpoint(ThermoID.TC1);
                    CurrentHeatsinkTemperatureThermocycler1 = _communicationService.GetThermocyclerHeatsinkTemperature(ThermoID.TC1);

                    var lidLockStatus = _communicationService.GetLidLockStatuses(ThermoID.TC1);
                    LidLockStatusTC1       = lidLockStatus.LockStatus;
                    LidUnlockStatusTC1     = lidLockStatus.UnlockStatus;
                    // Reads element 0 of the lid statuses set at the start of this tick.
                    LidClosedSensorColorTC1  = LidStatuses[0] == LidStatus.Closed ? Colors.Green : Colors.Gray;
                    LidLockColorTC1          = LidLockStatusTC1 == LidLockStatus.Locked ? Colors.Green : Colors.Gray;
                    LidUnlockColorTC1        = LidUnlockStatusTC1==LidUnlockStatus.Unlocked ? Colors.Green : Colors.Gray;

                    // The setter re-evaluates both fan commands when the status changes.
                    FanStatusTC1            = _communicationService.GetFanStatus(ThermoID.TC1);
                    FanActiveColorTC1       = FanStatusTC1 == FanStatus.On ? Colors.Green : Colors.Gray;

                    // Access to the recording lists is locked because ExecuteClear and ExecuteSave
                    // touch the same lists.
                    lock (_lock)
                    {
                        if (_saveThermocyclingTC1)
                        {
                            // The start time is fixed by the first tick after recording starts or
                            // after a clear. All durations are measured from that time.
                            if (_startDateTC1 is null)
                            {
                                _startDateTC1 = DateTime.Now;
                            }

                            // The number of stored samples; index - 1 is the last sample, used as
                            // the comparison base.
                            var index = _datePointsTC1.Count;
                            // When nothing is stored yet, zero is the comparison base.
                            var previousPressure = index > 0
                                ? _pressurePointsTC1[index - 1].Item1
                                : 0;
                            var previousTemperatureTC1HP1S1 = index > 0
                                ? _thermocyclingPointsTC1[0][index - 1].Item1
                                : 0;
                            var previousTemperatureTC1HP1S2 = index > 0
                                ? _thermocyclingPointsTC1[1][index - 1].Item1
                                : 0;
                            var previousTemperatureTC1HP2S1 = index > 0
                                ? _thermocyclingPointsTC1[2][index - 1].Item1
                                : 0;
                            var previousTemperatureTC1HP2S2 = index > 0
                                ? _thermocyclingPointsTC1[3][index - 1].Item1
                                : 0;
                            var previousTemperatureTC1HP3S1 = index > 0
                                ? _thermocyclingPointsTC1[4][index - 1].Item1
                                : 0;
                            var previousTemperatureTC1HP3S2 = index > 0
                                ? _thermocyclingPointsTC1[5][index - 1].Item1
                                : 0;
                            var previousTemperatureTC1Heatsink = index > 0
                                ? _thermocyclingPointsTC1[6][index - 1].Item1
                                : 0;

                            // A sample is recorded only when the pressure or one of the seven
                            // temperatures moved by more than 0.01 since the last stored point. If
                            // nothing changes, nothing is stored, so rows are spaced by change,
                            // not by tick. The first sample is compared against zeros, so it is
                            // almost always stored.
                            if (Math.Abs(CurrentPressureThermocycler1 - previousPressure) > 0.01
                                || Math.Abs(TemperatureTC1HP1S1 - previousTemperatureTC1HP1S1) > 0.01
                                || Math.Abs(TemperatureTC1HP1S2 - previousTemperatureTC1HP1S2) > 0.01
                                || Math.Abs(TemperatureTC1HP2S1 - previousTemperatureTC1HP2S1) > 0.01
                                || Math.Abs(TemperatureTC1HP2S2 - previousTemperatureTC1HP2S2) > 0.01
                                || Math.Abs(TemperatureTC1HP3S1 - previousTemperatureTC1HP3S1) > 0.01
                                || Math.Abs(TemperatureTC1HP3S2 - previousTemperatureTC1HP3S2) > 0.01
                                || Math.Abs(TemperatureTC1Heatsink - previousTemperatureTC1Heatsink) > 0.01
                            )
                            {
                                // The elapsed time since recording started is stored in tenths of
                                // a second. For example, 12.37 s becomes 123.
                                var duration = DateTime.Now - (DateTime)_startDateTC1;
                                var averageDuration = (uint)Math.Floor(
                                    duration.TotalSeconds // Convert Timespan in Second
                                    * 10 //Convert Timespan in 100ms
                                    );

                                // The clock is read again here for the chart label, after the
                                // duration was computed.
                                _datePointsTC1.Add((DateTime.Now, averageDuration));
                                _pressurePointsTC1.Add((CurrentPressureThermocycler1, pressureSetpointTC1));
                                // All seven temperature lists, the six PWM lists, the date list
                                // and the pressure list must grow together. ExecuteSave reads all
                                // of them with the same index.
                                if (_thermocyclingPointsTC1.Count > 0)
                                {
                                    _thermocyclingPointsTC1[0].Add((TemperatureTC1HP1S1, setPointHP[ThermoID.TC1]['1']));
                                    _thermocyclingPointsTC1[1].Add((TemperatureTC1HP1S2, setPointHP[ThermoID.TC1]['2']));
                                    _thermocyclingPointsTC1[2].Add((TemperatureTC1HP2S1, setPointHP[ThermoID.TC1]['3']));
                                    _thermocyclingPointsTC1[3].Add((TemperatureTC1HP2S2, setPointHP[ThermoID.TC1]['4']));
                                    _thermocyclingPointsTC1[4].Add((TemperatureTC1HP3S1, setPointHP[ThermoID.TC1]['5']));
                                    _thermocyclingPointsTC1[5].Add((TemperatureTC1HP3S2, setPointHP[ThermoID.TC1]['6']));
                                    // The heatsink has no setpoint, so a fixed value is stored in
                                    // its place. ExecuteSave never writes that value, and the
                                    // chart never draws it.
                                    _thermocyclingPointsTC1[6].Add((TemperatureTC1Heatsink, -999.9f));
                                }

                                if (_heatinPlatePwmTC1.Count > 0)
                                {
                                    _heatinPlatePwmTC1[0].Add(pwmHP1);
                                    _heatinPlatePwmTC1[1].Add(pwmHP2);
                                    _heatinPlatePwmTC1[2].Add(pwmHP3);
                                    _heatinPlatePwmTC1[3].Add(pwmHP4);
                                    _heatinPlatePwmTC1[4].Add(pwmHP5);
                                    _heatinPlatePwmTC1[5].Add(pwmHP6);
                                }

                                if (_updateGraphics)
                                {
                                    // The chart shows the last DURATION_SIZE stored points. For
                                    // example, with 45 points, index becomes 45 and fromIndex
                                    // becomes 15, so points 15 to 44 fill chart slots 0 to 29.
                                    // With 10 points, only slots 0 to 9 are overwritten and the
                                    // remaining slots keep their earlier values.
                                    index++;
                                    // fromIndex is the first stored sample shown; it never goes
                                    // below 0.
                                    var fromIndex = index - DURATION_SIZE;
                                    if (fromIndex < 0)
                                    {
                                        fromIndex = 0;
                                    }

                                    // Labels are rebuilt from scratch on each redraw.
                                    SeriesDurationTC1.Clear();
                                    for (var id = fromIndex; id < index; id++)
                                    {
                                        SeriesDurationTC1.Add(_datePointsTC1[id].Item1.ToString("HH:mm:ss"));
                                        // Values are truncated to int because the chart values are
                                        // ChartValues<int>.
                                        SeriesPressureTC1[0].ActualValues[id - fromIndex] =
                                            (int)_pressurePointsTC1[id].Item1;

                                        // Keys 0 to 6 write series 0 to 6; the casts truncate
                                        // toward zero, so 24.8 is drawn as 24.
                                        for (var par = 0; par < _thermocyclingPointsTC1.Count; par++)
                                        {
                                            SeriesTemperatureTC1[par].ActualValues[id - fromIndex] =
                                                (int)_thermocyclingPointsTC1[par][id].Item1;
                                            // Only the S1 sensor of each plate (keys 0, 2 and 4)
                                            // supplies the dashed setpoint series 7, 8 and 9, one
                                            // series per plate.
                                            switch (par)
                                            {
                                                case 0:
                                                    SeriesTemperatureTC1[7].ActualValues[id - fromIndex] =
                                                        (int)_thermocyclingPointsTC1[par][id].Item2;
                                                    break;
                                                case 2:
                                                    SeriesTemperatureTC1[8].ActualValues[id - fromIndex] =
                                                        (int)_thermocyclingPointsTC1[par][id].Item2;
                                                    break;
                                                case 4:
                                                    SeriesTemperatureTC1[9].ActualValues[id - fromIndex] =
                                                        (int)_thermocyclingPointsTC1[par][id].Item2;
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // TC2 is polled with the same steps as TC1, through its own properties and lists.
                if (_disabledThermo is not ThermoID.TC2)
                {
                    var pidStatus = _communicationService.GetPIDStatus(ThermoID.TC2, '1');
                    TemperatureTC2HP1S1 = pidStatus.TemperaturePID;
                    StatusTC2HP1S1 = pidStatus.PeltierStatus;
                    var pwmHP1 = pidStatus.PWM;
                    setPointHP[ThermoID.TC2]['1'] = pidStatus.TemperaturSetPointPID;

                    pidStatus = _communicationService.GetPIDStatus(ThermoID.TC2, '2');
                    TemperatureTC2HP1S2 = pidStatus.TemperaturePID;
                    StatusTC2HP1S2 = pidStatus.PeltierStatus;
                    var pwmHP2 = pidStatus.PWM;
                    setPointHP[ThermoID.TC2]['2'] = pidStatus.TemperaturSetPointPID;

                    pidStatus = _communicationService.GetPIDStatus(ThermoID.TC2, '3');
                    TemperatureTC2HP2S1 = pidStatus.TemperaturePID;
                    StatusTC2HP2S1 = pidStatus.PeltierStatus;
                    var pwmHP3 = pidStatus.PWM;
                    setPointHP[ThermoID.TC2]['3'] = pidStatus.TemperaturSetPointPID;

                    pidStatus = _communicationService.GetPIDStatus(ThermoID.TC2, '4');
                    TemperatureTC2HP2S2 = pidStatus.TemperaturePID;
                    StatusTC2HP2S2 = pidStatus.PeltierStatus;
                    var pwmHP4 = pidStatus.PWM;
                    setPointHP[ThermoID.TC2]['4'] = pidStatus.TemperaturSetPointPID;

                    pidStatus = _communicationService.GetPIDStatus(ThermoID.TC2, '5');
                    TemperatureTC2HP3S1 = pidStatus.TemperaturePID;
                    StatusTC2HP3S1 = pidStatus.PeltierStatus;
                    var pwmHP5 = pidStatus.PWM;
                    setPointHP[ThermoID.TC2]['5'] = pidStatus.TemperaturSetPointPID;

                    pidStatus = _communicationService.GetPIDStatus(ThermoID.TC2, '6');
                    TemperatureTC2HP3S2 = pidStatus.TemperaturePID;
                    StatusTC2HP3S2 = pidStatus.PeltierStatus;
                    var pwmHP6 = pidStatus.PWM;
                    setPointHP[ThermoID.TC2]['6'] = pidStatus.TemperaturSetPointPID;

                    // Fuse state of TC2 from six further PID reads.
                    StatusTC2ThermalFuse = IsThermalFuseInFault(ThermoID.TC2);

                    CurrentPressureThermocycler2 = _communicationService.ReadPressureThermocycler(ThermoID.TC2);
                    // Kept only for the recorded sample, as for TC1.
                    var pressureSetpointTC2 = _communicationService.ReadPressureSetpoint(ThermoID.TC2);
                    CurrentHeatsinkTemperatureThermocycler2 = _communicationService.GetThermocyclerHeatsinkTemperature(ThermoID.TC2);

                    var lidLockStatus       = _communicationService.GetLidLockStatuses(ThermoID.TC2);
                    LidLockStatusTC2       = lidLockStatus.LockStatus;
                    LidUnlockStatusTC2     = lidLockStatus.UnlockStatus;
                    // Reads element 1 of the lid statuses set at the start of this tick.
                    LidClosedSensorColorTC2  = LidStatuses[1] == LidStatus.Closed ? Colors.Green : Colors.Gray;
                    LidLockColorTC2          = LidLockStatusTC2 == LidLockStatus.Locked ? Colors.Green : Colors.Gray;
                    LidUnlockColorTC2        = LidUnlockStatusTC2==LidUnlockStatus.Unlocked ? Colors.Green : Colors.Gray;

                    FanStatusTC2 = _communicationService.GetFanStatus(ThermoID.TC2);
                    FanActiveColorTC2 = FanStatusTC2 == FanStatus.On ? Colors.Green : Colors.Gray;

                    // Same locked recording block as for TC1, on the TC2 lists and start date.
                    lock (_lock)
                    {
                        if (_saveThermocyclingTC2)
                        {
                            if (_startDateTC2 is null)
                            {
                                _startDateTC2 = DateTime.Now;
                            }

                            // The number of stored TC2 samples, with the same comparison base as
                            // for TC1.
                            var index = _datePointsTC2.Count;
                            var previousPressure = index > 0
                                ? _pressurePointsTC2[index - 1].Item1
                                : 0;

                            var previousTemperatureTC2HP1S1 = index > 0
                                ? _thermocyclingPointsTC2[0][index - 1].Item1
                                : 0;
                            var previousTemperatureTC2HP1S2 = index > 0
                                ? _thermocyclingPointsTC2[1][index - 1].Item1
                                : 0;
                            var previousTemperatureTC2HP2S1 = index > 0
                                ? _thermocyclingPointsTC2[2][index - 1].Item1
                                : 0;
                            var previousTemperatureTC2HP2S2 = index > 0
                                ? _thermocyclingPointsTC2[3][index - 1].Item1
                                : 0;
                            var previousTemperatureTC2HP3S1 = index > 0
                                ? _thermocyclingPointsTC2[4][index - 1].Item1
                                : 0;
                            var previousTemperatureTC2HP3S2 = index > 0
                                ? _thermocyclingPointsTC2[5][index - 1].Item1
                                : 0;

                            var previousTemperatureTC2Heatsink = index > 0
                                ? _thermocyclingPointsTC2[6][index - 1].Item1
                                : 0;
                            // TC2 follows the same rule as TC1: a sample is stored only when a
                            // reading changed by more than 0.01.
                            if (Math.Abs(CurrentPressureThermocycler2 - previousPressure) > 0.01
                                || Math.Abs(TemperatureTC2HP1S1 - previousTemperatureTC2HP1S1) > 0.01
                                || Math.Abs(TemperatureTC2HP1S2 - previousTemperatureTC2HP1S2) > 0.01
                                || Math.Abs(TemperatureTC2HP2S1 - previousTemperatureTC2HP2S1) > 0.01
                                || Math.Abs(TemperatureTC2HP2S2 - previousTemperatureTC2HP2S2) > 0.01
                                || Math.Abs(TemperatureTC2HP3S1 - previousTemperatureTC2HP3S1) > 0.01
                                || Math.Abs(TemperatureTC2HP3S2 - previousTemperatureTC2HP3S2) > 0.01
                                || Math.Abs(TemperatureTC2Heatsink - previousTemperatureTC2Heatsink) > 0.01
                            )
                            {
                                // The elapsed time is in tenths of a second, so 8.05 s becomes 80.
                                var duration = DateTime.Now - (DateTime)_startDateTC2;
                                var averageDuration = (uint)Math.Floor(
                                    duration.TotalSeconds // Convert Timespan in Second
                                    * 10 //Convert Timespan in 100ms
                                    );

                                // Appends to the date and pressure lists first; the temperature
                                // and PWM lists follow in the same tick.
                                _datePointsTC2.Add((DateTime.Now, averageDuration));
                                _pressurePointsTC2.Add((CurrentPressureThermocycler2, pressureSetpointTC2));
                                if (_thermocyclingPointsTC2.Count > 0)
                                {
                                    _thermocyclingPointsTC2[0].Add((TemperatureTC2HP1S1, setPointHP[ThermoID.TC2]['1']));
                                    _thermocyclingPointsTC2[1].Add((TemperatureTC2HP1S2, setPointHP[ThermoID.TC2]['2']));
                                    _thermocyclingPointsTC2[2].Add((TemperatureTC2HP2S1, setPointHP[ThermoID.TC2]['3']));
                                    _thermocyclingPointsTC2[3].Add((TemperatureTC2HP2S2, setPointHP[ThermoID.TC2]['4']));
                                    _thermocyclingPointsTC2[4].Add((TemperatureTC2HP3S1, setPointHP[ThermoID.TC2]['5']));
                                    _thermocyclingPointsTC2[5].Add((TemperatureTC2HP3S2, setPointHP[ThermoID.TC2]['6']));
                                    // The heatsink gets the same fixed setpoint placeholder as on
                                    // TC1.
                                    _thermocyclingPointsTC2[6].Add((TemperatureTC2Heatsink, -999.9f));
                                }

                                if (_heatinPlatePwmTC2.Count > 0)
                                {
                                    _heatinPlatePwmTC2[0].Add(pwmHP1);
                                    _heatinPlatePwmTC2[1].Add(pwmHP2);
                                    _heatinPlatePwmTC2[2].Add(pwmHP3);
                                    _heatinPlatePwmTC2[3].Add(pwmHP4);
                                    _heatinPlatePwmTC2[4].Add(pwmHP5);
                                    _heatinPlatePwmTC2[5].Add(pwmHP6);
                                }

                                if (_updateGraphics)
                                {
                                    // TC2 uses the same sliding window of the last DURATION_SIZE
                                    // points as the TC1 chart.
                                    index++;
                                    // The TC2 window works like TC1's: 45 samples give fromIndex
                                    // 15.
                                    var fromIndex = index - DURATION_SIZE;
                                    if (fromIndex < 0)
                                    {
                                        fromIndex = 0;
                                    }

                                    SeriesDurationTC2.Clear();
                                    for (var id = fromIndex; id < index; id++)
                                    {
                                        SeriesDurationTC2.Add(_datePointsTC2[id].Item1.ToString("HH:mm:ss"));
                                        SeriesPressureTC2[0].ActualValues[id - fromIndex] =
                                            (int)_pressurePointsTC2[id].Item1;
                                        // Series 0 to 6 get temperatures, and series 7 to 9 get
                                        // setpoints from keys 0, 2 and 4.
                                        for (var par = 0; par < _thermocyclingPointsTC2.Count; par++)
                                        {
                                            SeriesTemperatureTC2[par].ActualValues[id - fromIndex] =
                                                (int)_thermocyclingPointsTC2[par][id].Item1;
                                            switch (par)
                                            {
                                                case 0:
                                                    SeriesTemperatureTC2[7].ActualValues[id - fromIndex] =
                                                        (int)_thermocyclingPointsTC2[par][id].Item2;
                                                    break;
                                                case 2:
                                                    SeriesTemperatureTC2[8].ActualValues[id - fromIndex] =
                                                        (int)_thermocyclingPointsTC2[par][id].Item2;
                                                    break;
                                                case 4:
                                                    SeriesTemperatureTC2[9].ActualValues[id - fromIndex] =
                                                        (int)_thermocyclingPointsTC2[par][id].Item2;
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                // Step counts are updated for both thermocyclers, including a disabled one, and
                // each collection always holds three entries, one per heating plate.
                var amplificationProgress = _communicationService.GetAmplificationProgress();
                // The amplification progress arrays must hold at least three entries each; every
                // value is copied by index.
                CurrentStepsCountTC1[0] = amplificationProgress.CurrentStepsCountTC1[0];
                CurrentStepsCountTC1[1] = amplificationProgress.CurrentStepsCountTC1[1];
                CurrentStepsCountTC1[2] = amplificationProgress.CurrentStepsCountTC1[2];
                TotalStepsCountTC1[0] = amplificationProgress.TotalStepsCountTC1[0];
                TotalStepsCountTC1[1] = amplificationProgress.TotalStepsCountTC1[1];
                TotalStepsCountTC1[2] = amplificationProgress.TotalStepsCountTC1[2];

                CurrentStepsCountTC2[0] = amplificationProgress.CurrentStepsCountTC2[0];
                CurrentStepsCountTC2[1] = amplificationProgress.CurrentStepsCountTC2[1];
                CurrentStepsCountTC2[2] = amplificationProgress.CurrentStepsCountTC2[2];
                TotalStepsCountTC2[0] = amplificationProgress.TotalStepsCountTC2[0];
                TotalStepsCountTC2[1] = amplificationProgress.TotalStepsCountTC2[1];
                TotalStepsCountTC2[2] = amplificationProgress.TotalStepsCountTC2[2];

                // The ETA is the current clock time plus the seconds left. It stays blank while no
                // cycle is launched.
                GlobalCycleTC1ETA = CyclingStatus1 == ThermocyclingStatus.Stopped ? "" : $"{DateTime.Now.AddSeconds(amplificationProgress.TimeLeftTC1):hh:mm:ss}";
                // The hh format is the 12-hour clock, so a finish at 14:05:30 shows as 02:05:30,
                // while chart labels use HH. With 90 s left at 10:00:00 the text shows 10:01:30.
                GlobalCycleTC2ETA = CyclingStatus2 == ThermocyclingStatus.Stopped ? "" : $"{DateTime.Now.AddSeconds(amplificationProgress.TimeLeftTC2):hh:mm:ss}";
                TextETA1 = CyclingStatus1 == ThermocyclingStatus.Stopped ? "" : "Cycle ETA:";
                TextETA2 = CyclingStatus2 == ThermocyclingStatus.Stopped ? "" : "Cycle ETA:";

                // Refreshed on each tick because their CanExecute methods read Peltier and fan
                // states that change here.
                StartPIDRegulation.RaiseCanExecuteChanged();
                StopPIDRegulation.RaiseCanExecuteChanged();
                ActivateFan.RaiseCanExecuteChanged();
                DeactivateFan.RaiseCanExecuteChanged();

                // Raised only when the whole tick succeeded.
                OnUpdateButtons?.Invoke();

                UpdateXMLSelected();
            }
            catch
            {
                //DO NOTHING
            }
        }

        /// <summary>
        /// Gray for NotActivated and any other unlisted value, Green for Regulated, Orange for
        /// NotRegulated and Red for the five error values.
        /// </summary>
        private Color GetColorFromStatus(PeltierStatus status)
        {
            return status switch
            {
                PeltierStatus.NotActivated      => Colors.Gray,
                PeltierStatus.Regulated         => Colors.Green,
                PeltierStatus.NotRegulated      => Colors.Orange,
                PeltierStatus.Error0x01         => Colors.Red,
                PeltierStatus.Error0x02         => Colors.Red,
                PeltierStatus.Error0x04         => Colors.Red,
                PeltierStatus.Error0x08         => Colors.Red,
                PeltierStatus.Error0x10         => Colors.Red,
                _                               => Colors.Gray
            };
        }

        /// <summary>
        /// Red in fault, Gray otherwise.
        /// </summary>
        private Color GetColorFromThermalFuse(bool inFault)
        {
            return !inFault ? Colors.Gray : Colors.Red;
        }



        /// <summary>
        /// Only Running counts as active; the disabled thermocycler is not read again here.
        /// </summary>
        private void OnMainServiceStatusChanged(System.ServiceProcess.ServiceControllerStatus status)
        {
            IsMainServiceActived = status == System.ServiceProcess.ServiceControllerStatus.Running;
        }

        /// <summary>
        /// On connection, the disabled thermocycler is read again and its panel is disabled.
        /// Commands are re-evaluated against the new state.
        /// </summary>
        private void OnConnectionChanged(bool connected)
        {
            IsMainServiceActived = connected;

            if (connected)
            {
                // Queried only here, so _disabledThermo keeps its last value while disconnected.
                _disabledThermo = _communicationService.GetDisabledThermocycler().CurrentDisabledThermocycler;
                TC1PannelEnabled = _disabledThermo is not ThermoID.TC1;
                TC2PannelEnabled = _disabledThermo is not ThermoID.TC2;

                OpenThermocyclerLid.RaiseCanExecuteChanged();
                CloseThermocyclerLid.RaiseCanExecuteChanged();

                _toggleLidLockThermocyclerCde[0].RaiseCanExecuteChanged();
                _toggleLidLockThermocyclerCde[1].RaiseCanExecuteChanged();

                // Runs after IsMainServiceActived was set to true, so RefreshEVValues takes the
                // reading branch.
                RefreshEVValues();
            }
        }

        /// <summary>
        /// The fuse is reported in fault if any of the six PIDs reports it. A disabled thermocycler
        /// always reads as not in fault.
        /// </summary>
        private bool IsThermalFuseInFault(ThermoID thermoId)
        {
            if (thermoId == _disabledThermo)
            {
                return false;
            }

            // The loop advances the char from '1' to '6', six PIDs in all, and returns at the
            // first fault found.
            for (var number = '1'; number <= '6'; number++)
            {
                if (_communicationService.GetPIDStatus(thermoId, number).ThermalFuseInFault)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The LED turns green for any status other than NotLaunched, and Launch and Stop
        /// availability follows the same status.
        /// </summary>
        private void OnRoboticChanged(RoboticPoco roboticPoco)
        {
            // ThermoId values other than TC1 and TC2 are ignored.
            switch (roboticPoco.ThermoId)
            {
                case ThermoID.TC1:
                    CyclingStatus1 = roboticPoco.ThermocyclingStatus;
                    LedColorThermocycler1 = CyclingStatus1 == ThermocyclingStatus.Stopped ? Colors.Gray : Colors.Green;
                    LaunchTC1.RaiseCanExecuteChanged();
                    StopTC1.RaiseCanExecuteChanged();
                    break;
                case ThermoID.TC2:
                    CyclingStatus2 = roboticPoco.ThermocyclingStatus;
                    LedColorThermocycler2 = CyclingStatus2 == ThermocyclingStatus.Stopped ? Colors.Gray : Colors.Green;
                    LaunchTC2.RaiseCanExecuteChanged();
                    StopTC2.RaiseCanExecuteChanged();
                    break;
            }
        }

        /// <summary>
        /// The tick handler is added only when neither thermocycler is recording. While recording,
        /// UnsubscribeToGlobalTimer keeps the handler attached, so adding it again here would make
        /// OnTick run twice per tick.
        /// </summary>
        internal void SubscribeToGlobalTimer()
        {
            // The redraw flag is set first, so the first tick after subscribing already draws the
            // charts.
            _updateGraphics = true;
            if (!_saveThermocyclingTC1 && !_saveThermocyclingTC2)
            {
                _communicationService.GlobalTimer.Tick += OnTick;
            }
        }

        /// <summary>
        /// While recording, the handler stays attached so samples keep being stored. Only the chart
        /// redraw stops, because _updateGraphics becomes false.
        /// </summary>
        internal void UnsubscribeToGlobalTimer()
        {
            // Clearing the flag stops only chart updates; recording continues if the handler stays
            // attached.
            _updateGraphics = false;
            if (!_saveThermocyclingTC1 && !_saveThermocyclingTC2)
            {
                _communicationService.GlobalTimer.Tick -= OnTick;
            }
        }
    }
}
