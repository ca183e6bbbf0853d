/*
 * Drives the whole instrument from one object: it keeps the instrument, mode and shutdown states,
 * checks the serial number and licence, gives each module its electronic board, and starts, stops
 * and monitors the modules. Modules and services come lazily from the injection container, and
 * WireModules hands out the boards once the licence has passed EnsureLicenseAccepted in Start or
 * InitializeAllModules. For each thermocycler, SetThermocyclePrograms stores the programs and the
 * managed heating plate flags that the preheat, send, check and remaining-time methods then read
 * under the _programs lock. LaunchThermoCycleService chains these into partition, amplification
 * and release, polling every 500 ms. Thermal fuse and power supply faults seen by NotifyException
 * or CheckHeatingPlates are remembered until cleared. The optical calibrations read their settings
 * from parameters by reflection and run as non-blocking commands that the Stop methods cancel
 * through token sources.
 */
using CommonData.Data;
using CommonData.Interfaces;
using CommonData.Managers.EnvironmentHelpers;
using CommonData.Managers.XMLParser;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using CommunicationPocos;
using DalFacade.Library.Interfaces;
using GalvoTro.Injection.Containers;
using Microsoft.Win32;
using Parameters.Interface;
using Robotic.BoardCommunication;
using Robotic.Door;
using Robotic.IMF;
using Robotic.ImageHelpers;
using Robotic.InputOutputSensors;
using Robotic.Loading;
using Robotic.Optical;
using Robotic.Pressure;
using Robotic.Robot;
using Robotic.RoboticCommand;
using Robotic.Thermocycler;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Robotic
{
    /// <summary>
    /// The instrument facade: states, licence, serial number, module start-up and shutdown, and
    /// the thermocycling and optical calibration sequences that span several modules.
    /// </summary>
    /// <remarks>
    /// The modules are resolved from the container on first use, so a licence or a serial number
    /// can be checked without touching any hardware. No path starts or initializes modules before
    /// <see cref="CheckLicenseFile"/> has accepted the licence.
    /// </remarks>
    public class GlobalInstrument : IGlobalInstrument
    {
        #region Constants

        /// <summary>
        /// Registry key holding the instrument serial number (value "SerialNumber").
        /// </summary>
        private static readonly string[] _serialNumberKey = { "SOFTWARE", "PriviNor", "QX700 Instrument Controller" };
        /// <summary>
        /// Name of the registry value under _serialNumberKey, in the LocalMachine hive, read by
        /// SerialNumber and written by SetSerialNumber.
        /// </summary>
        private const string _serialNumberValue = "SerialNumber";

        /// <summary>
        /// Dotted prefixes for parameter names: ReadParameter and ReadParameters append a setting
        /// or field name to them. For example, the extra step duration is read from
        /// _amplificationExtraStepParameter + "Duration".
        /// </summary>
        private const string _logsRetentionParameter = "Instrument.LogsRetentionDays";
        private const string _amplificationExtraStepParameter = "Thermocycler.AmplificationExtraStep.";
        private const string _ratioParameters = "Optical.RatioMeasurement.";
        private const string _zFocusParameters = "Optical.ZFocusAutoAdjust.";
        private const string _flatFieldParameters = "Optical.FlatFieldCalibration.";

        /// <summary>
        /// Bit of a PID error byte raised by a blown thermal fuse.
        /// </summary>
        private const byte _thermalFuseErrorBit = 0x08;

        #endregion

        #region Fields

        /// <summary>
        /// Used only by Resolve&lt;T&gt;, so the constructor resolves nothing itself.
        /// </summary>
        private readonly IInjectionContainer _container;
        private readonly Lazy<IParametersManager> _parametersManager;
        private readonly Lazy<IRoboticCmdManager> _commandManager;
        private readonly Lazy<IDalRoboticFacade> _dalRoboticFacade;
        private readonly Lazy<IMetaDataInstrument> _metaDataInstrument;
        private readonly Lazy<IImageProcessingManager> _imageProcessingManager;
        private readonly Lazy<IImageFileManager> _imageFileManager;
        private readonly Lazy<IInputOutputSensors> _inputOutputSensors;
        private readonly Lazy<IBoardDriverFactory> _boardDriverFactory;
        private readonly Lazy<IThermoFactory> _thermoFactory;
        private readonly Lazy<IRobot> _robot;
        private readonly Lazy<IPressure> _pressure;
        private readonly Lazy<IOpticalModule> _optical;
        private readonly Lazy<ILoading> _loading;
        private readonly Lazy<IDoor> _door;
        private readonly Lazy<IIMF> _imf;

        /// <summary>
        /// Guards only the compare-and-set of the three state fields below; the matching events are
        /// raised after the lock is released.
        /// </summary>
        private readonly object _stateLock = new object();
        private InstrumentState _instrumentState = InstrumentState.NotStarted;
        private InstrumentMode _instrumentMode = InstrumentMode.Unknown;
        private ShutdownState _shutdownState = ShutdownState.Unknown;
        /// <summary>
        /// Replacing the licence through the License setter, or changing the serial number, resets
        /// _licenseAccepted. Only CheckLicenseFile sets it to true.
        /// </summary>
        private LicenseInfo _license;
        private bool _licenseAccepted;
        /// <summary>
        /// True between WireModules and Stop. StopAll, Stop and PrepareForShutdown check it, so
        /// they never resolve modules that were never wired.
        /// </summary>
        private bool _modulesWired;
        /// <summary>
        /// Written by CheckDisabledElectronicBoards; null when both thermocycler boards are
        /// enabled.
        /// </summary>
        private ThermoID? _currentDisabledThermocycler;

        /// <summary>
        /// Stored programs by thermocycler. The object is also the lock for _managedHeatingPlates
        /// and the four amplification dictionaries below, so program data and progress data are
        /// always read and written under one lock.
        /// </summary>
        private readonly Dictionary<ThermoID, RoboticPoco> _programs = new();
        /// <summary>
        /// Three flags per thermocycler, indexed by the HeatingPlateID value. Only TC1 and TC2 have
        /// entries, so GetManagedHeatingPlates throws KeyNotFoundException for any other id.
        /// </summary>
        private readonly Dictionary<ThermoID, bool[]> _managedHeatingPlates = new()
        {
            { ThermoID.TC1, new bool[3] },
            { ThermoID.TC2, new bool[3] },
        };
        /// <summary>
        /// Per thermocycler, one entry per heating plate: the last step count reported by the
        /// board, and the total step count the launched programs will execute.
        /// </summary>
        private readonly Dictionary<ThermoID, List<ushort>> _amplificationCurrentSteps = new();
        private readonly Dictionary<ThermoID, List<ushort>> _amplificationTotalSteps = new();
        /// <summary>
        /// Launch time used by GetGlobalCycleDurationLeft. StopThermocyclerRegulation removes it,
        /// so no time is reported as left afterwards.
        /// </summary>
        private readonly Dictionary<ThermoID, DateTime> _amplificationStart = new();
        /// <summary>
        /// Last ended flag of each plate. CheckThermocycleStatus compares it with the new one to
        /// raise the end notification only once.
        /// </summary>
        private readonly Dictionary<ThermoID, bool[]> _amplificationFinished = new();
        /// <summary>
        /// Each set is locked on itself because it is filled from NotifyException, which module
        /// events and the initialization task also reach, and read by CheckHeatingPlates.
        /// </summary>
        private readonly HashSet<ThermoID> _thermalFuseFaults = new();
        private readonly HashSet<ThermoID> _powerSupplyFaults = new();

        /// <summary>
        /// Replaced by NewToken at each launch and cancelled by StopZFocusSequence or
        /// StopFlatFieldSequence. A sweep sees only the token of the source that existed when it
        /// was launched.
        /// </summary>
        private CancellationTokenSource _zFocusCancel = new CancellationTokenSource();
        private CancellationTokenSource _flatFieldCancel = new CancellationTokenSource();

        #endregion

        #region Events

        /// <summary>
        /// The three state events fire only when the value actually changes, and outside
        /// _stateLock, so a handler may read or set a state.
        /// </summary>
        public event Action<InstrumentState> InstrumentStateChanged;
        public event Action<InstrumentMode> InstrumentModeChanged;
        public event Action<ShutdownState> ShutdownStateChanged;
        public event Action<string> SerialNumberChanged;
        public event Action<RoboticPoco> ThermocyclingStatusChanged;
        /// <summary>
        /// Raised for every exception passed to NotifyException. ManagedExceptionOccured follows it
        /// only for IManagedException instances.
        /// </summary>
        public event Action<ExceptionPoco> ExceptionOccured;
        public event Action<IManagedException> ManagedExceptionOccured;
        /// <summary>
        /// Arguments are the Z position in mm, the focus score and the running image index.
        /// </summary>
        public event Action<float, float, int> NewFocusPointCalculated;
        public event Action BeforeRoboticInitializationInUserMode;
        public event Action AfterRoboticInitializationInUserMode;
        public event Action AfterRoboticPrepareForShutdown;
        /// <summary>
        /// started is true once the plate has reported a step or ended; finished is true when its
        /// program has ended.
        /// </summary>
        public event Action<(ThermoID thermoId, HeatingPlateID HeatingPId, bool started, bool finished)> NotifyStateHeatingPlateAmplification;
        public event Action<DateTime> OnLogsPurge;
        /// <summary>
        /// Raised at the very start of StopAll, before any module is stopped, with this instance as
        /// sender.
        /// </summary>
        public event EventHandler StopAllRequested;
        public event Action<FlatFieldCalibrationProgressPoco> FlatFieldCalibrationProgress;
        public event Action<FlatFieldNewCorrectionPoco> FlatFieldCalibrationNewCorrection;

        #endregion

        #region Constructor

        /// <summary>
        /// No module or service is created here; each is resolved on first access to its Lazy
        /// value.
        /// </summary>
        public GlobalInstrument(IInjectionContainer container)
        {
            _container = container;
            _parametersManager = Resolve<IParametersManager>();
            _commandManager = Resolve<IRoboticCmdManager>();
            _dalRoboticFacade = Resolve<IDalRoboticFacade>();
            _metaDataInstrument = Resolve<IMetaDataInstrument>();
            _imageProcessingManager = Resolve<IImageProcessingManager>();
            _imageFileManager = Resolve<IImageFileManager>();
            _inputOutputSensors = Resolve<IInputOutputSensors>();
            _boardDriverFactory = Resolve<IBoardDriverFactory>();
            _thermoFactory = Resolve<IThermoFactory>();
            _robot = Resolve<IRobot>();
            _pressure = Resolve<IPressure>();
            _optical = Resolve<IOpticalModule>();
            _loading = Resolve<ILoading>();
            _door = Resolve<IDoor>();
            _imf = Resolve<IIMF>();
        }

        /// <summary>
        /// ExecutionAndPublication makes concurrent first accesses share a single resolution, so
        /// each module instance is created only once.
        /// </summary>
        private Lazy<T> Resolve<T>() => new Lazy<T>(() => _container.Resolve<T>(), LazyThreadSafetyMode.ExecutionAndPublication);

        #endregion

        #region Properties

        public InstrumentMode InstrumentMode => _instrumentMode;

        public InstrumentState InstrumentState => _instrumentState;

        /// <summary>
        /// Read again on each access. Enum.Parse throws when the parameter text is not an
        /// InstrumentType name, and the call also throws when the parameter is missing.
        /// </summary>
        public InstrumentType InstrumentType =>
            (InstrumentType)Enum.Parse(typeof(InstrumentType), _parametersManager.Value.GetParameter("Instrument.InstrumentType").GetValue().GetString());

        public ShutdownState ShutdownState => _shutdownState;

        /// <summary>
        /// Read from the registry (the file-backed stand-in off Windows); null when never set.
        /// </summary>
        public string SerialNumber => RegistryManager.GetValue(RegistryHive.LocalMachine, _serialNumberValue, _serialNumberKey);

        /// <summary>
        /// Needs at least one enabled thermocycler ready. AreAllModulesReady needs all of them,
        /// which holds trivially when both are disabled.
        /// </summary>
        public bool IsReadyForThermocycling =>
            _instrumentState == InstrumentState.Ready && AvailableForThermocycling
            && Pressure.IsReady && EnabledThermocyclers().Any(t => ThermoFactory.Thermo(t).IsReady);

        public bool IsReadyForScanning =>
            _instrumentState == InstrumentState.Ready && AvailableForScanning
            && Optical.IsReady && Robot.IsReady;

        /// <summary>
        /// Within this class, these two flags are only read by the readiness properties above.
        /// </summary>
        public bool AvailableForThermocycling { get; set; } = true;

        public bool AvailableForScanning { get; set; } = true;

        /// <summary>
        /// Preheat step run before each heating plate program when
        /// "Thermocycler.AmplificationExtraStep.Enabled" is true ([55°C, 5s] when the temperature
        /// or the duration is not set). When disabled its duration is 0.
        /// </summary>
        public Step AmplificationExtraStep
        {
            get
            {
                // The parameters are queried again on each read, so a changed setting applies to
                // the next program sent.
                bool enabled = ReadParameter(_amplificationExtraStepParameter + "Enabled", v => v.GetBoolean(), false);
                // Id 0 puts the step before the program, once WithExtraStep has shifted the
                // others. Temperature and slope are read even when the step is disabled, but a
                // zero duration makes WithExtraStep ignore it. With the step enabled but no
                // duration parameter, Duration is 5. With no slope parameter, the slope falls back
                // to "Thermocycler.SlopeDefault", and then to 0.
                return new Step
                {
                    Id = 0,
                    Duration = enabled ? ReadParameter(_amplificationExtraStepParameter + "Duration", v => v.GetUInt16(), (ushort)5) : (ushort)0,
                    TempHP = ReadParameter(_amplificationExtraStepParameter + "Temperature", v => v.GetSingle(), 55f),
                    SlopeHP = ReadParameter(_amplificationExtraStepParameter + "Slope", v => v.GetSingle(),
                        ReadParameter("Thermocycler.SlopeDefault", v => v.GetSingle(), 0f)),
                };
            }
        }

        public IRobot Robot => _robot.Value;
        public IPressure Pressure => _pressure.Value;
        public IThermoFactory ThermoFactory => _thermoFactory.Value;
        public IBoardDriverFactory BoardDriverFactory => _boardDriverFactory.Value;
        public IThermo Thermo1 => ThermoFactory.Thermo(ThermoID.TC1);
        public IThermo Thermo2 => ThermoFactory.Thermo(ThermoID.TC2);
        public IOpticalModule Optical => _optical.Value;
        /// <summary>
        /// Reached through the optical module, so reading it resolves Optical.
        /// </summary>
        public ILedsBlock LedsBlock => Optical.LedsBlock;
        public ILoading Loading => _loading.Value;
        public IDoor Door => _door.Value;
        public IIMF Imf => _imf.Value;

        /// <summary>
        /// Set by SetThermocyclingStatus for the matching thermocycler.
        /// </summary>
        public ThermocyclingStatus TC1thermocyclingStatus { get; set; }
        public ThermocyclingStatus TC2thermocyclingStatus { get; set; }

        /// <summary>
        /// Loaded from the database by Start and updated by SetLastThermocyclerLaunched.
        /// </summary>
        public ThermoID? LastThermocyclerLaunched { get; private set; }

        /// <summary>
        /// Setting a licence withdraws any earlier acceptance: it must pass
        /// <see cref="CheckLicenseFile"/> again before modules can start.
        /// </summary>
        public LicenseInfo License
        {
            get => _license;
            set
            {
                _license = value;
                // The next Start, StartAll, InitializeAllModules or RestartController runs
                // CheckLicenseFile again anyway. Clearing the flag also makes the stored state
                // honest until then.
                _licenseAccepted = false;
            }
        }

        /// <summary>
        /// Set by StopController and cleared by Start.
        /// </summary>
        public bool StopControllerAsked { get; private set; }

        #endregion

        #region States

        /// <summary>
        /// Returns without logging or raising InstrumentStateChanged when the state is unchanged.
        /// For example, calling Ready twice notifies listeners only once.
        /// </summary>
        private void SetInstrumentState(InstrumentState state)
        {
            lock (_stateLock)
            {
                if (_instrumentState == state) return;
                _instrumentState = state;
            }
            Trace.TraceInformation($"{nameof(GlobalInstrument)} - Instrument state: {state}");
            InstrumentStateChanged?.Invoke(state);
        }

        /// <summary>
        /// Same compare-and-set pattern as SetInstrumentState, applied to the shutdown state.
        /// </summary>
        private void SetShutdownState(ShutdownState state)
        {
            lock (_stateLock)
            {
                if (_shutdownState == state) return;
                _shutdownState = state;
            }
            Trace.TraceInformation($"{nameof(GlobalInstrument)} - Shutdown state: {state}");
            ShutdownStateChanged?.Invoke(state);
        }

        /// <summary>
        /// Same compare-and-set pattern, for the mode. RetrieveInstrumentMode and
        /// SwitchInstrumentMode are its callers.
        /// </summary>
        private void SetInstrumentMode(InstrumentMode mode)
        {
            lock (_stateLock)
            {
                if (_instrumentMode == mode) return;
                _instrumentMode = mode;
            }
            Trace.TraceInformation($"{nameof(GlobalInstrument)} - Instrument mode: {mode}");
            InstrumentModeChanged?.Invoke(mode);
        }

        public void RetrieveInstrumentMode()
        {
            // The database holds the mode; this only copies it into memory and raises
            // InstrumentModeChanged when it differs.
            SetInstrumentMode(_dalRoboticFacade.Value.GetInstrumentMode());
            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(RetrieveInstrumentMode)}: {_instrumentMode}");
        }

        /// <summary>
        /// User and service modes swap; the new mode is stored in the database.
        /// </summary>
        public void SwitchInstrumentMode()
        {
            // Only Service flips to User. User and Unknown both go to Service.
            InstrumentMode mode = _instrumentMode == InstrumentMode.Service ? InstrumentMode.User : InstrumentMode.Service;
            // The database is written first, so a failing write leaves the in-memory mode and its
            // event untouched.
            _dalRoboticFacade.Value.SetInstrumentMode(mode);
            SetInstrumentMode(mode);
        }

        /// <summary>
        /// Ready makes shutdown not authorized again; only a successful PrepareForShutdown
        /// authorizes it.
        /// </summary>
        public void Ready()
        {
            SetInstrumentState(InstrumentState.Ready);
            SetShutdownState(ShutdownState.NotAuthorized);
            Imf.SetAreasStates(ImfEvent.InstrumentReady);
        }

        public bool AreAllModulesReady()
        {
            // Thermocyclers with a disabled board are left out, so a disabled TC2 does not block
            // readiness.
            return Pressure.IsReady && Loading.IsReady && Robot.IsReady && Optical.IsReady
                && EnabledThermocyclers().All(t => ThermoFactory.Thermo(t).IsReady);
        }

        #endregion

        #region Serial number and licence

        /// <summary>
        /// Stores the serial number in the registry and in the instrument metadata. Blank or
        /// whitespace-holding numbers are refused. The licence must then be checked again.
        /// </summary>
        public void SetSerialNumber(string serialNumber)
        {
            // Null, empty and blank values are refused, and so is any value holding inner
            // whitespace, for example "AB 12".
            if (string.IsNullOrWhiteSpace(serialNumber) || serialNumber.Any(char.IsWhiteSpace))
            {
                throw new ManagedException(ErrorCodes.Serial_Number_Invalid, $"Invalid serial number \"{serialNumber}\"");
            }

            // The registry is written before the metadata. If the registry write throws, the
            // metadata and the licence flag keep their old values.
            RegistryManager.AddOrUpdateValue(RegistryHive.LocalMachine, _serialNumberValue, serialNumber, _serialNumberKey);
            _metaDataInstrument.Value.SerialNumber = serialNumber;
            // A licence accepted for the previous number must not stay accepted. The next start
            // runs CheckLicenseFile again.
            _licenseAccepted = false;

            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(SetSerialNumber)}: {serialNumber}");
            // Raised only after both stores have been updated.
            SerialNumberChanged?.Invoke(serialNumber);
        }

        /// <summary>
        /// Accepts the licence only when there is one, its serial number is the instrument's and
        /// it has not expired (it is valid through its expiration day). Otherwise throws
        /// LicenseMissingOrCorrupted, LicenseSerialNumber or LicenseExpiration, and modules cannot
        /// start.
        /// </summary>
        public void CheckLicenseFile()
        {
            // Cleared first, so every throw below leaves the licence refused.
            _licenseAccepted = false;
            // Copied once, so the whole check works on one licence even if License is replaced
            // meanwhile.
            LicenseInfo license = _license;

            if (license == null)
            {
                throw new ManagedException(ErrorCodes.LicenseMissingOrCorrupted, "License file is missing or corrupted");
            }

            string serialNumber = SerialNumber;
            // The comparison is ordinal, so case matters: a licence for "ab1" is refused on "AB1".
            // A missing instrument serial number always refuses.
            if (string.IsNullOrEmpty(serialNumber) || !string.Equals(license.SerialNumber, serialNumber, StringComparison.Ordinal))
            {
                throw new ManagedException(ErrorCodes.LicenseSerialNumber,
                    $"The license serial number ({license.SerialNumber}) is not the instrument serial number ({serialNumber})");
            }

            // Only dates are compared. A licence expiring today is still accepted, and it is
            // refused from the next day.
            if (license.ExpirationDate.Date < DateTime.Today)
            {
                throw new ManagedException(ErrorCodes.LicenseExpiration,
                    $"The license expired on {license.ExpirationDate:yyyy-MM-dd}");
            }

            _licenseAccepted = true;
            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(CheckLicenseFile)}: license accepted until {license.ExpirationDate:yyyy-MM-dd}");
        }

        /// <summary>
        /// Re-checks the licence before any module start; throws when it is refused.
        /// </summary>
        private void EnsureLicenseAccepted()
        {
            // Reads the licence, serial number and date again on every call. A licence that has
            // expired since the last check, or a serial number changed by SetSerialNumber,
            // therefore stops a start here.
            CheckLicenseFile();
            if (!_licenseAccepted)
            {
                throw new ManagedException(ErrorCodes.LicenseMissingOrCorrupted, "License file is missing or corrupted");
            }
        }

        /// <summary>
        /// Fails when no parameter is loaded or the loaded file is corrupted; unadjusted
        /// parameters are only reported.
        /// </summary>
        public void CheckParametersFileLoaded()
        {
            IParametersManager parametersManager = _parametersManager.Value;
            // An empty manager is treated as an unloaded file; the corruption check runs only once
            // something is loaded.
            if (parametersManager.ParametersCount == 0)
            {
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "The parameters file is not loaded");
            }
            if (parametersManager.AreLoadedParametersCorrupted())
            {
                throw new ManagedException(ErrorCodes.LoadedCorruptedParameters, "Instrument parameters are corrupted");
            }
            // Only a warning: unadjusted parameters do not stop the start.
            if (!parametersManager.IsAdjustableParametersAllAdjusted())
            {
                Trace.TraceWarning($"{nameof(GlobalInstrument)}.{nameof(CheckParametersFileLoaded)}: some adjustable parameters are not adjusted");
            }
        }

        #endregion

        #region Electronic boards

        /// <summary>
        /// A thermocycler board is disabled when the licence does not grant its thermocycler or
        /// when the database disables it. The other boards are always enabled.
        /// </summary>
        public void CheckDisabledElectronicBoards()
        {
            ThermoID? disabledInDb = _dalRoboticFacade.Value.GetDisabledThermocycler();
            // With no licence loaded, the rights are null and only the database can disable a
            // board.
            LicenseInfo.ThermocyclersAccessRight rights = _license?.Thermocyclers;

            // For example, a licence granting TC1 only, with nothing disabled in the database,
            // gives tc1Disabled false and tc2Disabled true.
            bool tc1Disabled = (rights != null && !rights.thermocycler_1) || disabledInDb == ThermoID.TC1;
            bool tc2Disabled = (rights != null && !rights.thermocycler_2) || disabledInDb == ThermoID.TC2;

            // Setting IsDisabled removes the board from EnabledThermocyclers, so it is left out of
            // parameter loading, initialization, stopping and readiness.
            BoardDriverFactory.BoardDriver(ElectronicBoardID.Thermocycler1Board).IsDisabled = tc1Disabled;
            BoardDriverFactory.BoardDriver(ElectronicBoardID.Thermocycler2Board).IsDisabled = tc2Disabled;

            // When both boards are disabled, TC1 is the one recorded.
            _currentDisabledThermocycler = tc1Disabled ? ThermoID.TC1 : tc2Disabled ? ThermoID.TC2 : null;
            // The lid sensors of a disabled thermocycler are then read as closed.
            _inputOutputSensors.Value.DisabledThermocycler = _currentDisabledThermocycler;
            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(CheckDisabledElectronicBoards)}: " +
                $"TC1 disabled={tc1Disabled}, TC2 disabled={tc2Disabled}, disabled in DB={disabledInDb?.ToString() ?? "none"}");
        }

        public ThermoID? GetCurrentDisabledThermocycler() => _currentDisabledThermocycler;

        /// <summary>
        /// Reads the stored choice, which may differ from the applied one until
        /// CheckDisabledElectronicBoards runs again.
        /// </summary>
        public ThermoID? GetDisabledThermocyclerFromDB() => _dalRoboticFacade.Value.GetDisabledThermocycler();

        /// <summary>
        /// Stored in the database; applied by the next <see cref="CheckDisabledElectronicBoards"/>.
        /// </summary>
        public void SetDisabledThermocycler(ThermoID? thermoID)
        {
            _dalRoboticFacade.Value.DisableThermocycler(thermoID);
        }

        /// <summary>
        /// The thermocyclers whose board is enabled.
        /// </summary>
        private IEnumerable<ThermoID> EnabledThermocyclers() =>
            new[] { ThermoID.TC1, ThermoID.TC2 }.Where(t => !BoardDriverFactory.BoardDriver(
                t == ThermoID.TC1 ? ElectronicBoardID.Thermocycler1Board : ElectronicBoardID.Thermocycler2Board).IsDisabled);

        /// <summary>
        /// Reads and logs the firmware version of every enabled board, and keeps them in the
        /// instrument metadata. A board that does not answer is logged and skipped.
        /// </summary>
        public void RetrieveAllBoardFirmwareVersions()
        {
            // One text line per board, in ElectronicBoardID order, stored in the metadata at the
            // end.
            var versions = new List<string>();
            foreach (ElectronicBoardID boardID in Enum.GetValues<ElectronicBoardID>())
            {
                IBoardDriver board = BoardDriverFactory.BoardDriver(boardID);
                // A board the factory does not return is left out of the list entirely.
                if (board == null) continue;
                // Disabled boards are listed but never queried.
                if (board.IsDisabled)
                {
                    versions.Add($"Board {board.BoardName}: disabled");
                    continue;
                }

                try
                {
                    string version = board.GetFirmwareVersion(true);
                    versions.Add($"Board {board.BoardName}: {version}");
                    // A version other than the expected one is only logged as a warning; the board
                    // stays in use.
                    if (!string.Equals(version, board.ExpectedFirmwareVersion, StringComparison.Ordinal))
                    {
                        Trace.TraceWarning($"{nameof(GlobalInstrument)}.{nameof(RetrieveAllBoardFirmwareVersions)}: board {board.BoardName} firmware {version}, expected {board.ExpectedFirmwareVersion}");
                    }
                }
                catch (Exception e)
                {
                    // One failing board does not stop the others from being read.
                    versions.Add($"Board {board.BoardName}: unavailable");
                    Trace.TraceError($"{nameof(GlobalInstrument)}.{nameof(RetrieveAllBoardFirmwareVersions)}: board {board.BoardName}: {e.Message}");
                }
            }

            _metaDataInstrument.Value.BoardFirmwareVersion = versions.ToArray();
            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(RetrieveAllBoardFirmwareVersions)}", versions.ToArray());
        }

        /// <summary>
        /// Gives each module and axis its board: robot axes, LED axis, LEDs and pinch on the robot
        /// board; loading axes, barcode reader and pressure on the loading-pressure board.
        /// </summary>
        private void WireModules()
        {
            // Run once per wired period: Stop clears _modulesWired, so the next Start or
            // InitializeAllModules wires again.
            if (_modulesWired) return;

            IBoardDriver robotBoard = BoardDriverFactory.BoardDriver(ElectronicBoardID.RobotBoard);
            IBoardDriver loadingPressureBoard = BoardDriverFactory.BoardDriver(ElectronicBoardID.LoadingPressureBoard);

            // The sensor service reads inputs from both the robot board and the loading and
            // pressure board.
            _inputOutputSensors.Value.RobotBoardDriver = robotBoard;
            _inputOutputSensors.Value.LoadingPressureBoardDriver = loadingPressureBoard;

            Robot.RobotBoardDriver = robotBoard;
            Robot.Pinch.PinchSensorBoardDriver = robotBoard;
            Robot.AxisDrivers.X.BoardDriver = robotBoard;
            Robot.AxisDrivers.Y.BoardDriver = robotBoard;
            Robot.AxisDrivers.Z.BoardDriver = robotBoard;
            // A delegate, so the robot asks Loading at the time of each check rather than keeping
            // a value.
            Robot.LoadingModuleIsBasketAtWorkingAreaPosition = () => Loading.IsBasketAtWorkingAreaPosition();

            // The LED block and its axis share the robot board with the robot axes.
            LedsBlock.LedsBoardDriver = robotBoard;
            LedsBlock.LedsAxisDriver.BoardDriver = robotBoard;

            Pressure.PressureBoardDriver = loadingPressureBoard;
            Loading.LoadingBoardDriver = loadingPressureBoard;
            Loading.BarcodeReader.BarcodeReaderBoardDriver = loadingPressureBoard;
            Loading.AxisDrivers.Lift.BoardDriver = loadingPressureBoard;
            Loading.AxisDrivers.Fork.BoardDriver = loadingPressureBoard;
            Loading.AxisDrivers.Basket.BoardDriver = loadingPressureBoard;
            // A delegate, so Loading sees a mode later changed by SwitchInstrumentMode.
            Loading.InstrumentMode = () => InstrumentMode;

            // Both thermocyclers are wired even when their board is disabled; only the calls
            // elsewhere are filtered.
            Thermo1.ThermoBoardDriver = BoardDriverFactory.BoardDriver(ElectronicBoardID.Thermocycler1Board);
            Thermo2.ThermoBoardDriver = BoardDriverFactory.BoardDriver(ElectronicBoardID.Thermocycler2Board);
            Imf.IMFBoardDriver = BoardDriverFactory.BoardDriver(ElectronicBoardID.IMFBoard);

            // Module exceptions then go through NotifyException, which records thermocycler faults
            // and forwards them to clients.
            Pressure.ManagedExceptionOccured += NotifyException;
            Loading.ManagedExceptionOccured += NotifyException;
            Door.ManagedExceptionOccured += NotifyException;

            _modulesWired = true;
        }

        #endregion

        #region Start and stop

        /// <summary>
        /// Checks the licence, wires and loads the modules and starts their initialization.
        /// </summary>
        public void Start()
        {
            // The licence check comes first, so a refused licence throws before any state change
            // or wiring.
            EnsureLicenseAccepted();
            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(Start)}");

            // Clears a stop requested by StopController, so the new run is not seen as stopping.
            StopControllerAsked = false;
            SetInstrumentState(InstrumentState.Initializing);
            WireModules();
            // Must follow WireModules, because loading the parameters reaches modules through
            // their boards. Thermocyclers with a disabled board are skipped.
            LoadModulesParameters();
            // Read before initialization so the value is set when the modules start.
            LastThermocyclerLaunched = _dalRoboticFacade.Value.LastorDefaultThermocyclerLaunched();

            // Not waited for: Start returns while the modules are still initializing, and failures
            // reach clients through NotifyException.
            InitializeAllModules(false);
        }

        private void LoadModulesParameters()
        {
            Imf.LoadParameters();
            Pressure.LoadParameters();
            // EnabledThermocyclers reads the boards' IsDisabled flags, so
            // CheckDisabledElectronicBoards must already have run for its choice to apply here.
            foreach (ThermoID thermo in EnabledThermocyclers())
            {
                ThermoFactory.Thermo(thermo).LoadParameters();
            }
            Loading.LoadParameters();
            Robot.LoadParameters();
            Door.LoadParameters();
        }

        /// <summary>
        /// Pressure first (its board also reads the sensors), then the enabled thermocyclers,
        /// loading (the robot waits for the basket when it starts with a chip), robot and optics.
        /// Monitoring starts once every module is initialized. Failures are notified.
        /// </summary>
        public void InitializeAllModules(bool syncCall = false)
        {
            EnsureLicenseAccepted();
            WireModules();

            // Taken before the task starts, so the user-mode events match the mode at the time of
            // the call.
            bool userMode = _instrumentMode == InstrumentMode.User;
            // The state is not changed again here on success or failure; Ready moves it to Ready.
            SetInstrumentState(InstrumentState.Initializing);
            Imf.SetAreasStates(ImfEvent.InstrumentInitializing);
            if (userMode)
            {
                BeforeRoboticInitializationInUserMode?.Invoke();
            }

            // The steps run in order, and the first exception ends the task. Later modules are
            // then left uninitialized, monitoring is not started and
            // AfterRoboticInitializationInUserMode is not raised.
            Task initialization = Task.Run(() =>
            {
                try
                {
                    Pressure.Initialize();
                    foreach (ThermoID thermo in EnabledThermocyclers())
                    {
                        ThermoFactory.Thermo(thermo).Initialize();
                    }
                    Loading.Initialize();
                    Robot.Initialize();
                    Optical.Initialize();
                    // Runs only after every module has initialized, so monitoring never reads a
                    // module that is still starting.
                    ActivateMonitoring();

                    if (userMode)
                    {
                        AfterRoboticInitializationInUserMode?.Invoke();
                    }
                    Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(InitializeAllModules)} - End");
                }
                catch (Exception e)
                {
                    // Caught inside the task, so a synchronous caller's Wait below completes
                    // without throwing; the failure is reported only through the events.
                    NotifyException(e);
                }
            });

            if (syncCall)
            {
                // With syncCall the caller blocks until the whole sequence has ended, whether it
                // succeeded or failed.
                initialization.Wait();
            }
        }

        public void StartAll()
        {
            // InitializeAllModules checks the licence again. This first check makes a refused
            // licence throw before anything else is called.
            EnsureLicenseAccepted();
            InitializeAllModules(false);
        }

        /// <summary>
        /// Raises StopAllRequested, then stops every started module and all regulations.
        /// </summary>
        public void StopAll()
        {
            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(StopAll)}");
            StopAllRequested?.Invoke(this, EventArgs.Empty);
            // Stopping is set even when nothing was wired, and it is followed directly by Stopped.
            SetInstrumentState(InstrumentState.Stopping);

            if (_modulesWired)
            {
                // Cancelling the calibration sweeps first keeps them from commanding the axes
                // while the modules stop.
                StopZFocusSequence();
                StopFlatFieldSequence();
                foreach (IModuleBase module in StartedModules())
                {
                    // Each stop runs in RunAndNotify, so one failing module still lets the others
                    // stop; its exception is only notified.
                    RunAndNotify(module.StopAll);
                }
                RunAndNotify(Pressure.StopAnyThermoRegulations);
                foreach (ThermoID thermo in EnabledThermocyclers())
                {
                    RunAndNotify(ThermoFactory.Thermo(thermo).StopAllCycles);
                }
                // Reached only when wired, so the IMF is not resolved just to report a stop.
                Imf.SetAreasStates(ImfEvent.InstrumentStopped);
            }

            SetInstrumentState(InstrumentState.Stopped);
        }

        /// <summary>
        /// Same order as the initialization in InitializeAllModules, with disabled thermocyclers
        /// left out.
        /// </summary>
        private IEnumerable<IModuleBase> StartedModules()
        {
            yield return Pressure;
            foreach (ThermoID thermo in EnabledThermocyclers())
            {
                yield return ThermoFactory.Thermo(thermo);
            }
            yield return Loading;
            yield return Robot;
            yield return Optical;
        }

        /// <summary>
        /// Stops the monitoring and the board links of the modules that were started. Safe to call
        /// when nothing was started.
        /// </summary>
        public void Stop()
        {
            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(Stop)}");
            // Without wiring there is no monitoring and no board link to stop, and modules are not
            // resolved.
            if (_modulesWired)
            {
                RunAndNotify(Pressure.StopPressureMonitoring);
                RunAndNotify(Pressure.StopInternalTemperatureMonitoring);
                RunAndNotify(Door.StopMonitoring);
                RunAndNotify(Loading.StopMonitoring);
                // Every board returned by the factory has its link stopped, disabled ones
                // included.
                foreach (ElectronicBoardID boardID in Enum.GetValues<ElectronicBoardID>())
                {
                    IBoardDriver board = BoardDriverFactory.BoardDriver(boardID);
                    if (board != null) RunAndNotify(board.StopCom);
                }
                // Cleared so the next Start or InitializeAllModules wires again and subscribes its
                // handlers.
                _modulesWired = false;
            }
            SetInstrumentState(InstrumentState.Stopped);
        }

        public void StopController()
        {
            // Set before stopping, so the flag is already true while StopAll and Stop run.
            StopControllerAsked = true;
            if (_modulesWired)
            {
                StopAll();
            }
            Stop();
        }

        /// <summary>
        /// After a configuration change: stops, then starts again (licence checked again).
        /// </summary>
        public void RestartController()
        {
            // Checked before Stop, so a refused licence throws while the running modules are left
            // untouched.
            EnsureLicenseAccepted();
            Stop();
            Start();
        }

        /// <summary>
        /// No wiring or licence check is done here; InitializeAllModules calls it after all modules
        /// have initialized.
        /// </summary>
        public void ActivateMonitoring()
        {
            Pressure.StartPressureMonitoring();
            Pressure.StartInternalTemperatureMonitoring();
            Door.StartMonitoring();
            Loading.StartMonitoring();
        }

        /// <summary>
        /// Stops every regulation and, when asked, opens the door. Shutdown is authorized only
        /// when all of it succeeded.
        /// </summary>
        public void PrepareForShutdown(bool openDoor)
        {
            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(PrepareForShutdown)}", $"Open door: {openDoor}");
            // Withdrawn first, so any throw below leaves shutdown not authorized.
            SetShutdownState(ShutdownState.NotAuthorized);
            try
            {
                // When nothing was wired there is nothing to regulate, and shutdown is authorized
                // directly.
                if (_modulesWired)
                {
                    Imf.SetAreasStates(ImfEvent.InstrumentStopping);
                    Pressure.StopAnyThermoRegulations();
                    foreach (ThermoID thermo in EnabledThermocyclers())
                    {
                        StopThermocyclerRegulation(thermo);
                    }
                    LedsBlock.SetLedsTemperatureRegulation(false);
                    // The door is opened only after every regulation has been stopped.
                    if (openDoor)
                    {
                        Door.Open();
                    }
                    Imf.SetAreasStates(ImfEvent.InstrumentStopped);
                }
                SetShutdownState(ShutdownState.Authorized);
            }
            catch (Exception e)
            {
                // The failure is notified instead of thrown, and the shutdown state stays
                // NotAuthorized.
                NotifyException(e);
            }
            // Raised after success and after failure alike, so listeners always learn that the
            // preparation ended.
            AfterRoboticPrepareForShutdown?.Invoke();
        }

        public void OpenDoor()
        {
            Door.Open();
        }

        public DoorPoco GetDoorProperties()
        {
            return new DoorPoco { DoorStatus = Door.DoorStatus };
        }

        #endregion

        #region Exceptions and logs

        /// <summary>
        /// Sends the exception to the clients; a managed one is also raised as such, and a thermal
        /// fuse or power supply code marks its thermocycler in fault until cleared.
        /// </summary>
        public void NotifyException(Exception exception)
        {
            // Flatten also unwraps nested aggregates, so each leaf exception is notified on its
            // own and the aggregate itself never is.
            if (exception is AggregateException aggregate)
            {
                foreach (Exception inner in aggregate.Flatten().InnerExceptions)
                {
                    NotifyException(inner);
                }
                return;
            }

            Trace.TraceError($"{nameof(GlobalInstrument)}.{nameof(NotifyException)}: {exception.Message}");
            // The cast yields null for exceptions that do not implement IManagedException.
            IManagedException managed = exception as IManagedException;
            // Title shows a managed code as eight hexadecimal digits, for example a code of 0x1A2B
            // gives "0x00001A2B". Other exceptions show their type name, such as
            // "InvalidOperationException".
            ExceptionOccured?.Invoke(new ExceptionPoco
            {
                Message = exception.Message,
                Title = managed != null ? $"0x{(uint)managed.Code:X8}" : exception.GetType().Name,
                StackTrace = exception.StackTrace,
            });

            if (managed != null)
            {
                // The static type IManagedException selects the private overload below rather than
                // this method.
                NotifyException(managed);
            }
        }

        private void NotifyException(IManagedException managed)
        {
            // Only these four codes record a fault. Any other code is only forwarded through
            // ManagedExceptionOccured.
            switch (managed.Code)
            {
                case ErrorCodes.TC1ThermalFuse: lock (_thermalFuseFaults) _thermalFuseFaults.Add(ThermoID.TC1); break;
                case ErrorCodes.TC2ThermalFuse: lock (_thermalFuseFaults) _thermalFuseFaults.Add(ThermoID.TC2); break;
                case ErrorCodes.TC1ThermoPowerSupply: lock (_powerSupplyFaults) _powerSupplyFaults.Add(ThermoID.TC1); break;
                case ErrorCodes.TC2ThermoPowerSupply: lock (_powerSupplyFaults) _powerSupplyFaults.Add(ThermoID.TC2); break;
            }
            ManagedExceptionOccured?.Invoke(managed);
        }

        /// <summary>
        /// Runs one stop step and turns its exception into a notification, so the calling sequence
        /// goes on.
        /// </summary>
        private void RunAndNotify(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                NotifyException(e);
            }
        }

        /// <summary>
        /// Deletes the log files older than "Instrument.LogsRetentionDays" days and raises
        /// OnLogsPurge with that limit. Without the parameter nothing is purged.
        /// </summary>
        public void PurgeLogFiles()
        {
            // Any negative value, including the -1 used when the parameter is missing or
            // unreadable, skips the purge.
            int retentionDays = ReadParameter(_logsRetentionParameter, v => v.GetInt32(), -1);
            if (retentionDays < 0)
            {
                Trace.TraceWarning($"{nameof(GlobalInstrument)}.{nameof(PurgeLogFiles)}: no retention duration ({_logsRetentionParameter}), nothing purged");
                return;
            }

            // For example, 30 deletes files last written more than 30 days before now. A value of
            // 0 deletes every file written before this moment.
            DateTime limit = DateTime.Now.AddDays(-retentionDays);
            DirectoryInfo logs = EnvironmentManager.QX700InstrumentControllerLogsFolder;
            int deleted = 0;
            // A missing folder deletes nothing, but OnLogsPurge is still raised with the limit.
            if (logs.Exists)
            {
                // Files in subfolders are included; the folders themselves are kept.
                foreach (FileInfo file in logs.EnumerateFiles("*", SearchOption.AllDirectories).Where(f => f.LastWriteTime < limit))
                {
                    try
                    {
                        file.Delete();
                        // Only successful deletions are counted. A file that cannot be deleted is
                        // logged and skipped.
                        deleted++;
                    }
                    catch (Exception e)
                    {
                        Trace.TraceWarning($"{nameof(GlobalInstrument)}.{nameof(PurgeLogFiles)}: {file.FullName}: {e.Message}");
                    }
                }
            }

            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(PurgeLogFiles)}: {deleted} file(s) older than {limit:yyyy-MM-dd} deleted");
            OnLogsPurge?.Invoke(limit);
        }

        /// <summary>
        /// The parameter value, or the given default when the parameter is absent or unreadable.
        /// </summary>
        private T ReadParameter<T>(string name, Func<System.Text.Json.JsonElement, T> read, T defaultValue)
        {
            IParameter parameter = FindParameter(name);
            try
            {
                // Any exception from the reader, such as reading text as a number, also yields the
                // default.
                return parameter == null ? defaultValue : read(parameter.GetValue());
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The parameter, or null when the manager has none of that name.
        /// </summary>
        private IParameter FindParameter(string name)
        {
            try
            {
                // GetParameter throws ArgumentOutOfRangeException for an unknown name, which is
                // turned into null here. Other exceptions pass through.
                return _parametersManager.Value.GetParameter(name);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>
        /// Fills the public fields of T from the parameters named prefix + field name; a missing
        /// parameter throws ErrorLoadingParameter.
        /// </summary>
        private T ReadParameters<T>(string prefix) where T : new()
        {
            // T must have a parameterless constructor; fields with no matching filter keep the
            // values it sets.
            T result = new T();
            // Only public fields of primitive or string type are filled. Fields of other types
            // keep their defaults, and properties are not filled at all.
            foreach (FieldInfo field in typeof(T).GetFields().Where(f => f.FieldType.IsPrimitive || f.FieldType == typeof(string)))
            {
                // Unlike ReadParameter, a missing setting is an error here rather than a default.
                IParameter parameter = FindParameter(prefix + field.Name)
                    ?? throw new ManagedException(ErrorCodes.ErrorLoadingParameter, $"Parameter {prefix}{field.Name} not found");
                System.Text.Json.JsonElement value = parameter.GetValue();
                // Numbers go through double, so integral fields are rounded to the nearest value
                // with ties to even: 2.5 gives 2 and 3.7 gives 4. A value out of range for the
                // field type throws OverflowException.
                object converted = field.FieldType == typeof(string) ? value.ToString()
                    : Convert.ChangeType(value.GetDouble(), field.FieldType, System.Globalization.CultureInfo.InvariantCulture);
                field.SetValue(result, converted);
            }
            return result;
        }

        #endregion

        #region Thermocycling

        public void SetLastThermocyclerLaunched(ThermoID thermoID)
        {
            // The database is written first, so the property changes only once the value is
            // stored.
            _dalRoboticFacade.Value.SetLastThermocyclerLaunched(thermoID);
            LastThermocyclerLaunched = thermoID;
        }

        /// <summary>
        /// Keeps the programs of the thermocycler; a heating plate is managed when it has an
        /// amplification program.
        /// </summary>
        public void SetThermocyclePrograms(RoboticPoco roboticPoco)
        {
            lock (_programs)
            {
                // Replaces any earlier program of this thermocycler.
                _programs[roboticPoco.ThermoId] = roboticPoco;
                // For example, ThermoCycles holding a cycle and then null gives [true, false,
                // false]. A null list manages no plate.
                _managedHeatingPlates[roboticPoco.ThermoId] = Enumerable.Range(0, 3)
                    .Select(hp => roboticPoco.ThermoCycles != null && hp < roboticPoco.ThermoCycles.Count && roboticPoco.ThermoCycles[hp] != null)
                    .ToArray();
            }
            // The thermocycler gets the list as given, without the extra step;
            // SendAndStartAmplificationProgram later replaces it with the shifted cycles.
            ThermoFactory.Thermo(roboticPoco.ThermoId).Thermocycles = roboticPoco.ThermoCycles;
        }

        public void UpdateManagedHeatingPlateFromChipsLocationInCaseOfNoAmplification(RoboticPoco roboticPoco, bool[] chipOnHeatingPlate)
        {
            lock (_programs)
            {
                // Only the first three flags are kept, one per heating plate.
                _managedHeatingPlates[roboticPoco.ThermoId] = chipOnHeatingPlate.Take(3).ToArray();
            }
        }

        public List<bool> GetManagedHeatingPlates(ThermoID thermoID)
        {
            lock (_programs)
            {
                // A copy is returned, so callers cannot change the stored flags.
                return _managedHeatingPlates[thermoID].ToList();
            }
        }

        private RoboticPoco Program(ThermoID thermoID)
        {
            lock (_programs)
            {
                // Throws NoXmlProgramDefined when SetThermocyclePrograms has not run for this
                // thermocycler.
                return _programs.TryGetValue(thermoID, out RoboticPoco program) ? program
                    : throw new ManagedException(ErrorCodes.NoXmlProgramDefined, $"No program defined for {thermoID}");
            }
        }

        private PressureCycle PressureProgram(JobStep jobStep, ThermoID thermoID)
        {
            RoboticPoco program = Program(thermoID);
            // Release picks the release cycle; every other step, Amplification included, picks the
            // partition cycle.
            PressureCycle cycle = jobStep == JobStep.Release ? program.ReleaseCycle : program.PartitionCycle;
            return cycle ?? throw new ManagedException(ErrorCodes.NoXmlProgramDefined, $"No {jobStep} program defined for {thermoID}");
        }

        /// <summary>
        /// Each heating plate is regulated by two PID channels: HP1 by '1' and '2', HP2 by '3' and
        /// '4', and any other value by '5' and '6'.
        /// </summary>
        private static char[] Pids(HeatingPlateID hp) => hp switch
        {
            HeatingPlateID.HP1 => new[] { '1', '2' },
            HeatingPlateID.HP2 => new[] { '3', '4' },
            _ => new[] { '5', '6' },
        };

        private IEnumerable<HeatingPlateID> ManagedPlates(ThermoID thermoID)
        {
            bool[] managed = GetManagedHeatingPlates(thermoID).ToArray();
            // Uses each HeatingPlateID value as the index into the three managed flags, so plates
            // with a program or a chip are kept in enum order.
            return Enum.GetValues<HeatingPlateID>().Where(hp => managed[(int)hp]);
        }

        /// <summary>
        /// Sets the managed heating plates to the pressure program preheat temperature and starts
        /// their regulation.
        /// </summary>
        public void StartPreHeatingForPressureProgram(JobStep jobStep, ThermoID thermoID)
        {
            PressureCycle cycle = PressureProgram(jobStep, thermoID);
            IThermo thermo = ThermoFactory.Thermo(thermoID);
            foreach (HeatingPlateID hp in ManagedPlates(thermoID))
            {
                foreach (char pid in Pids(hp))
                {
                    // Both PIDs of a plate get the same preheat temperature before the plate's
                    // regulation is switched on.
                    thermo.SetTemperature(pid, cycle.Temperature.Value);
                }
                thermo.SetHPRegulation(hp, true);
            }
            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(StartPreHeatingForPressureProgram)}: {thermoID} {jobStep} at {cycle.Temperature.Value}°C for {cycle.Temperature.Duration}s");
        }

        public void SendAndStartPressureProgram(JobStep jobStep, ThermoID thermoID)
        {
            PressureCycle cycle = PressureProgram(jobStep, thermoID);
            // Checked before taking the lock, so an empty program throws without touching the
            // pressure module.
            if (cycle.StepsList == null || cycle.StepsList.Count == 0)
            {
                throw new ManagedException(ErrorCodes.NoXmlProgramDefined, $"The {jobStep} program of {thermoID} has no step");
            }
            // Pressurecycle is a single property of the shared pressure module. The lock keeps
            // another call, possibly for the other thermocycler, from replacing it between the
            // send and the launch.
            lock (_programs)
            {
                Pressure.Pressurecycle = cycle;
                Pressure.SendCycleSteps(thermoID);
                Pressure.SendLaunchCycle(thermoID, true);
            }
            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(SendAndStartPressureProgram)}: {thermoID} {jobStep}, {cycle.StepsList.Count} step(s)");
        }

        /// <summary>
        /// Sends the heating plate programs, with the extra preheat step first when it is enabled,
        /// and launches them on the managed plates.
        /// </summary>
        public void SendAndStartAmplificationProgram(ThermoID thermoID)
        {
            RoboticPoco program = Program(thermoID);
            IThermo thermo = ThermoFactory.Thermo(thermoID);
            // Read once, so every plate of this launch gets the same extra step.
            Step extraStep = AmplificationExtraStep;
            bool[] managed = GetManagedHeatingPlates(thermoID).ToArray();

            // Always three entries, one per plate, with null for a plate that has no program.
            List<ThermoCycle> cycles = Enumerable.Range(0, 3)
                .Select(hp => program.ThermoCycles != null && hp < program.ThermoCycles.Count ? WithExtraStep(program.ThermoCycles[hp], extraStep) : null)
                .ToList();
            // Replaces the cycles stored by SetThermocyclePrograms with the shifted ones, before
            // they are sent.
            thermo.Thermocycles = cycles;

            // Steps and loops are sent only for plates that are both managed and programmed.
            foreach (HeatingPlateID hp in Enum.GetValues<HeatingPlateID>().Where(hp => managed[(int)hp] && cycles[(int)hp] != null))
            {
                thermo.SendCycleSteps(hp);
                thermo.SendCycleLoops(hp);
            }
            // The launch call takes the managed flags themselves, so a managed plate is passed as
            // true even when it has no program.
            thermo.SendLaunchCycle(managed[0], managed[1], managed[2]);

            // Progress is reset at launch, so CheckThermocycleStatus and
            // GetGlobalCycleDurationLeft start from this launch.
            lock (_programs)
            {
                _amplificationStart[thermoID] = DateTime.Now;
                _amplificationFinished[thermoID] = new bool[3];
                _amplificationCurrentSteps[thermoID] = new List<ushort> { 0, 0, 0 };
                // Counted on the shifted cycles, so the extra step is included in each total.
                _amplificationTotalSteps[thermoID] = cycles.Select(c => (ushort)(c == null ? 0 : ExecutedStepCount(c))).ToList();
            }
            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(SendAndStartAmplificationProgram)}: {thermoID}, managed plates {string.Join(",", managed)}");
        }

        private static ThermoCycle WithExtraStep(ThermoCycle cycle, Step extraStep)
        {
            // A null cycle, or a disabled extra step, is returned unchanged and not copied.
            if (cycle == null || extraStep.Duration == 0) return cycle;

            // A new cycle is built and the stored program's steps are rebuilt from their Duration,
            // TempHP and SlopeHP.
            var shifted = new ThermoCycle();
            shifted.StepsList.Add(new Step { Id = 0, Duration = extraStep.Duration, TempHP = extraStep.TempHP, SlopeHP = extraStep.SlopeHP });
            // Each step id moves up by one to make room for the extra step at id 0.
            shifted.StepsList.AddRange(cycle.StepsList.Select(s => new Step { Id = (byte)(s.Id + 1), Duration = s.Duration, TempHP = s.TempHP, SlopeHP = s.SlopeHP }));
            // Loop bounds move with the step ids. For example, a loop over steps 1 to 2 becomes a
            // loop over steps 2 to 3.
            shifted.LoopsList.AddRange(cycle.LoopsList.Select(l => new Loop { Id = l.Id, NbIter = l.NbIter, IdStartLoop = (byte)(l.IdStartLoop + 1), IdEndLoop = (byte)(l.IdEndLoop + 1) }));
            return shifted;
        }

        /// <summary>
        /// Steps executed by a program: each step once, plus the extra iterations of its loops.
        /// </summary>
        private static int ExecutedStepCount(ThermoCycle cycle) =>
            cycle.StepsList.Count + cycle.LoopsList.Sum(l => Math.Max(0, l.NbIter - 1) * (l.IdEndLoop - l.IdStartLoop + 1));

        /// <summary>
        /// Seconds of the whole run, loops included. For example, steps of 60, 15, 30 and 60 s with
        /// a loop over steps 1 to 2 and NbIter 40 give 165 + 39 × 45 = 1920 s.
        /// </summary>
        private static double ProgramDuration(ThermoCycle cycle) =>
            cycle.StepsList.Sum(s => (double)s.Duration)
            + cycle.LoopsList.Sum(l => Math.Max(0, l.NbIter - 1) * cycle.StepsList.Where(s => s.Id >= l.IdStartLoop && s.Id <= l.IdEndLoop).Sum(s => (double)s.Duration));

        /// <summary>
        /// CheckHeatingPlates keeps throwing for this thermocycler until its fault is cleared here.
        /// </summary>
        public void ClearThermalFuseFault(ThermoID thermoID)
        {
            lock (_thermalFuseFaults) _thermalFuseFaults.Remove(thermoID);
        }

        public void ClearPowerSupplyFault(ThermoID thermoID)
        {
            lock (_powerSupplyFaults) _powerSupplyFaults.Remove(thermoID);
        }

        /// <summary>
        /// Throws while a thermal fuse or power supply fault is pending on the thermocycler, or
        /// when a PID of a managed plate reports an error (a thermal fuse one is remembered).
        /// </summary>
        public bool CheckHeatingPlates(JobStep jobStep, ThermoID thermoID)
        {
            bool tc1 = thermoID == ThermoID.TC1;
            // Recorded faults are checked before the board is read, so a blown fuse stops the
            // check without any board access.
            lock (_thermalFuseFaults)
                if (_thermalFuseFaults.Contains(thermoID))
                    throw new ManagedException(tc1 ? ErrorCodes.TC1ThermalFuse : ErrorCodes.TC2ThermalFuse, $"{thermoID} thermal fuse in fault");
            lock (_powerSupplyFaults)
                if (_powerSupplyFaults.Contains(thermoID))
                    throw new ManagedException(tc1 ? ErrorCodes.TC1ThermoPowerSupply : ErrorCodes.TC2ThermoPowerSupply, $"{thermoID} power supply in fault");

            IThermo thermo = ThermoFactory.Thermo(thermoID);
            thermo.UpdateStates(true);
            foreach (HeatingPlateID hp in ManagedPlates(thermoID))
            {
                foreach (char pid in Pids(hp))
                {
                    byte error = thermo.ReadErrorPID(pid);
                    // The fuse bit is tested before the other bits. For example, error 0x0C is
                    // reported as a thermal fuse fault and recorded, while 0x04 is reported as a
                    // heating plate error of the current step.
                    if ((error & _thermalFuseErrorBit) != 0)
                    {
                        lock (_thermalFuseFaults) _thermalFuseFaults.Add(thermoID);
                        throw new ManagedException(tc1 ? ErrorCodes.TC1ThermalFuse : ErrorCodes.TC2ThermalFuse, $"{thermoID} {hp} thermal fuse in fault");
                    }
                    // Any other non-zero byte throws without recording a fault, so the next check
                    // reads the board again.
                    if (error != 0)
                    {
                        throw new ManagedException(HeatingPlateError(jobStep, tc1), $"{thermoID} {hp} PID {pid} error 0x{error:X2} during {jobStep}");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Any step other than Partition and Release maps to the amplification codes.
        /// </summary>
        private static ErrorCodes HeatingPlateError(JobStep jobStep, bool tc1) => jobStep switch
        {
            JobStep.Partition => tc1 ? ErrorCodes.TC1HeatingPlateErrorDuringPartition : ErrorCodes.TC2HeatingPlateErrorDuringPartition,
            JobStep.Release => tc1 ? ErrorCodes.TC1HeatingPlateErrorDuringRelease : ErrorCodes.TC2HeatingPlateErrorDuringRelease,
            _ => tc1 ? ErrorCodes.TC1HeatingPlateErrorDuringAmplification : ErrorCodes.TC2HeatingPlateErrorDuringAmplification,
        };

        /// <summary>
        /// Same mapping as HeatingPlateError, applied to the pressure codes.
        /// </summary>
        private static ErrorCodes PressureError(JobStep jobStep, bool tc1) => jobStep switch
        {
            JobStep.Partition => tc1 ? ErrorCodes.TC1PressureErrorDuringPartition : ErrorCodes.TC2PressureErrorDuringPartition,
            JobStep.Release => tc1 ? ErrorCodes.TC1PressureErrorDuringRelease : ErrorCodes.TC2PressureErrorDuringRelease,
            _ => tc1 ? ErrorCodes.TC1PressureErrorDuringAmplification : ErrorCodes.TC2PressureErrorDuringAmplification,
        };

        /// <summary>
        /// Throws on a pressure error of the thermocycler; true when its pressure is regulated.
        /// </summary>
        public bool CheckPressureRegulation(JobStep jobStep, ThermoID thermoID)
        {
            if (Pressure.ReadThermoPressureError(thermoID))
            {
                throw new ManagedException(PressureError(jobStep, thermoID == ThermoID.TC1), $"{thermoID} pressure error during {jobStep}");
            }
            // Reached only without a pressure error; the result tells whether the thermocycler's
            // pressure regulation is regulated.
            return Pressure.IsThermoInRegulationRegulated(thermoID);
        }

        /// <summary>
        /// True while the cycle of the step is running: the pressure cycle for partition and
        /// release, the plate programs for amplification (each plate start and end is notified).
        /// </summary>
        public bool CheckThermocycleStatus(JobStep jobStep, ThermoID thermoID)
        {
            bool tc1 = thermoID == ThermoID.TC1;
            // Run at each poll, so a heating plate fault ends the wait for every step,
            // amplification included.
            CheckHeatingPlates(jobStep, thermoID);

            if (jobStep != JobStep.Amplification)
            {
                // Only its throw matters here; its regulated result is ignored.
                CheckPressureRegulation(jobStep, thermoID);
                (bool cycleEnded, bool error, byte errorId) = Pressure.GetCycleStates(thermoID);
                if (error)
                {
                    throw new ManagedException(PressureError(jobStep, tc1), $"{thermoID} pressure cycle error {errorId} during {jobStep}");
                }
                // True while the pressure cycle has not ended, which keeps WaitCycle polling.
                return !cycleEnded;
            }

            IThermo thermo = ThermoFactory.Thermo(thermoID);
            // Stays false when no plate is managed, so the wait ends at once.
            bool ongoing = false;
            foreach (HeatingPlateID hp in ManagedPlates(thermoID))
            {
                (bool ended, ushort stepsSinceStart, bool inError, byte errorId) = thermo.GetCycleStates(hp);
                // A plate in error throws at once, and the plates after it are not checked.
                if (inError)
                {
                    throw new ManagedException(HeatingPlateError(jobStep, tc1), $"{thermoID} {hp} cycle error {errorId}");
                }

                bool wasFinished;
                ushort previousStep;
                lock (_programs)
                {
                    // Missing entries are created when the plates are polled before any launch.
                    if (!_amplificationFinished.TryGetValue(thermoID, out bool[] finished))
                    {
                        _amplificationFinished[thermoID] = finished = new bool[3];
                        _amplificationCurrentSteps[thermoID] = new List<ushort> { 0, 0, 0 };
                    }
                    wasFinished = finished[(int)hp];
                    previousStep = _amplificationCurrentSteps[thermoID][(int)hp];
                    finished[(int)hp] = ended;
                    _amplificationCurrentSteps[thermoID][(int)hp] = stepsSinceStart;
                }

                // Notified once when the plate program starts and once when it ends.
                bool started = stepsSinceStart > 0 || ended;
                // For example, polls reporting 0, 3, 5 and then ended steps notify at 3, with
                // started true and finished false, and at the end, with both true. The 0 and 5
                // polls notify nothing.
                if ((previousStep == 0 && started) || ended != wasFinished)
                {
                    NotifyStateHeatingPlateAmplification?.Invoke((thermoID, hp, started, ended));
                }
                // The thermocycler stays ongoing while any managed plate has not ended.
                ongoing |= !ended;
            }
            return ongoing;
        }

        public (List<ushort> startStepIndexes, List<ushort> endStepIndexes) GetAmplificationStepsStatus(ThermoID thermoID)
        {
            lock (_programs)
            {
                // Copies are returned. Before any launch the current steps are three zeros and the
                // totals are null.
                List<ushort> current = _amplificationCurrentSteps.TryGetValue(thermoID, out var c) ? c.ToList() : new List<ushort> { 0, 0, 0 };
                List<ushort> total = _amplificationTotalSteps.TryGetValue(thermoID, out var t) ? t.ToList() : null;
                return (current, total);
            }
        }

        /// <summary>
        /// Remaining seconds of the longest managed plate program since its launch; 0 when none
        /// runs.
        /// </summary>
        public double GetGlobalCycleDurationLeft(ThermoID thermoID)
        {
            lock (_programs)
            {
                // Returns 0 when nothing was launched, when the run was stopped, or when there is
                // no program.
                if (!_amplificationStart.TryGetValue(thermoID, out DateTime start) || !_programs.TryGetValue(thermoID, out RoboticPoco program) || program.ThermoCycles == null)
                {
                    return 0;
                }
                Step extraStep = AmplificationExtraStep;
                // The index in Where is the plate number, so only managed plates count. Durations
                // include the extra step, which was also sent.
                double duration = program.ThermoCycles.Where((c, hp) => c != null && hp < 3 && _managedHeatingPlates[thermoID][hp])
                    .Select(c => ProgramDuration(WithExtraStep(c, extraStep)))
                    .DefaultIfEmpty(0)
                    .Max();
                // For example, plates of 1920 s and 1200 s give 1620 s at 300 s after launch, and
                // 0 once 1920 s have passed.
                return Math.Max(0, duration - (DateTime.Now - start).TotalSeconds);
            }
        }

        public void StopThermocyclerRegulation(ThermoID thermoID)
        {
            IThermo thermo = ThermoFactory.Thermo(thermoID);
            // The cycles are stopped before the regulations are switched off.
            thermo.StopAllCycles();
            // All three plates are switched off, managed or not.
            foreach (HeatingPlateID hp in Enum.GetValues<HeatingPlateID>())
            {
                thermo.SetHPRegulation(hp, false);
            }
            Pressure.StopRegulationThermocycler(thermoID);
            lock (_programs)
            {
                // Removing the start makes GetGlobalCycleDurationLeft report 0 from now on.
                _amplificationStart.Remove(thermoID);
            }
            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(StopThermocyclerRegulation)}: {thermoID}");
        }

        /// <summary>
        /// Stops the plate's cycle and regulation; the plate is no longer managed.
        /// </summary>
        public void StopHeatingPlateRegulation(HeatingPlateID HP, ThermoID thermoID)
        {
            IThermo thermo = ThermoFactory.Thermo(thermoID);
            // The launch call with false stops this plate's cycle before its regulation is
            // switched off.
            thermo.LaunchCycle(HP, 0, 0, false);
            thermo.SetHPRegulation(HP, false);
            lock (_programs)
            {
                // Once unmanaged, the plate is skipped by CheckHeatingPlates,
                // CheckThermocycleStatus and the remaining time.
                _managedHeatingPlates[thermoID][(int)HP] = false;
            }
            Trace.TraceInformation($"{nameof(GlobalInstrument)}.{nameof(StopHeatingPlateRegulation)}: {thermoID} {HP}");
        }

        public void SetThermocyclingStatus(ThermoID thermoID, JobStep jobStep)
        {
            // Any other step, NotDefined included, maps to Stopped.
            ThermocyclingStatus status = jobStep switch
            {
                JobStep.Partition => ThermocyclingStatus.Partitioning,
                JobStep.Amplification => ThermocyclingStatus.Thermocycling,
                JobStep.Release => ThermocyclingStatus.Releasing,
                _ => ThermocyclingStatus.Stopped,
            };
            if (thermoID == ThermoID.TC1) TC1thermocyclingStatus = status;
            else TC2thermocyclingStatus = status;

            // The event carries a new poco holding only the thermocycler id and the status, not
            // the stored program.
            ThermocyclingStatusChanged?.Invoke(new RoboticPoco { ThermoId = thermoID, ThermocyclingStatus = status });
        }

        /// <summary>
        /// Service run of a whole program, in the background.
        /// </summary>
        public void StartThermoCycleService(RoboticPoco roboticPoco)
        {
            // Not awaited: the command runs in the background and its failures are notified by
            // LaunchThermoCycleService.
            _commandManager.Value.RunCmd(() => LaunchThermoCycleService(roboticPoco), CallingMode.Nonblocking);
        }

        /// <summary>
        /// Service run of a whole program on every plate that has one: partition, amplification,
        /// then release, each step polled until its cycle ends. Regulation always stops at the end.
        /// </summary>
        public void LaunchThermoCycleService(RoboticPoco roboticPoco)
        {
            ThermoID thermoID = roboticPoco.ThermoId;
            try
            {
                // Sets the managed plates from this program, so every check below follows it.
                SetThermocyclePrograms(roboticPoco);
                if (roboticPoco.PartitionCycle != null)
                {
                    RunPressureStep(JobStep.Partition, thermoID);
                }
                // Amplification runs only when at least one plate has a cycle.
                if (roboticPoco.ThermoCycles != null && roboticPoco.ThermoCycles.Any(c => c != null))
                {
                    SetThermocyclingStatus(thermoID, JobStep.Amplification);
                    SendAndStartAmplificationProgram(thermoID);
                    WaitCycle(JobStep.Amplification, thermoID);
                }
                if (roboticPoco.ReleaseCycle != null)
                {
                    RunPressureStep(JobStep.Release, thermoID);
                }
            }
            catch (Exception e)
            {
                NotifyException(e);
                // Rethrown after notifying, so the command manager also ends the command as
                // failed.
                throw;
            }
            finally
            {
                // Runs after success, failure or a user stop alike, leaving the thermocycler
                // unregulated with status Stopped.
                StopThermocyclerRegulation(thermoID);
                SetThermocyclingStatus(thermoID, JobStep.NotDefined);
            }
        }

        private void RunPressureStep(JobStep jobStep, ThermoID thermoID)
        {
            SetThermocyclingStatus(thermoID, jobStep);
            StartPreHeatingForPressureProgram(jobStep, thermoID);
            // The preheat lasts Temperature.Duration seconds; for example, 30 s gives about 60
            // checks at 500 ms each.
            DateTime preheatEnd = DateTime.Now.AddSeconds(PressureProgram(jobStep, thermoID).Temperature.Duration);
            while (DateTime.Now < preheatEnd)
            {
                CheckHeatingPlates(jobStep, thermoID);
                ThrowIfStopped(thermoID);
                Thread.Sleep(500);
            }
            // The pressure program starts only once the preheat time has passed with no fault and
            // no stop.
            SendAndStartPressureProgram(jobStep, thermoID);
            WaitCycle(jobStep, thermoID);
        }

        private void WaitCycle(JobStep jobStep, ThermoID thermoID)
        {
            // Polls every 500 ms until CheckThermocycleStatus returns false or throws.
            while (CheckThermocycleStatus(jobStep, thermoID))
            {
                ThrowIfStopped(thermoID);
                Thread.Sleep(500);
            }
        }

        private void ThrowIfStopped(ThermoID thermoID)
        {
            // IsStopped of the thermocycler is checked, so a stop request is turned into an
            // exception that ends the run.
            if (ThermoFactory.Thermo(thermoID).IsStopped)
            {
                throw new ManagedException(ErrorCodes.StopAllRequestedByUser, "The Stop All is requested");
            }
        }

        #endregion

        #region Optical calibrations

        /// <summary>
        /// Focus sweep around the current Z with the given LED and current; every point is raised
        /// through NewFocusPointCalculated.
        /// </summary>
        public IRoboticCmd LaunchTestZFocus(int currentLed, int selectedLed)
        {
            // Parameters are read before the command is queued, so a missing parameter throws to
            // the caller at once.
            ZFocusAutoAdjustParams parameters = ReadParameters<ZFocusAutoAdjustParams>(_zFocusParameters);
            CancellationToken token = NewToken(ref _zFocusCancel);
            return _commandManager.Value.RunCmd(() =>
            {
                int index = 0;
                // The sweep is centred on the Z position read when the command starts.
                RunZFocusSweep(parameters, Robot.AxisDrivers.Z.GetPositionMm(), (FlashLedsID)selectedLed, currentLed, ref index, token);
            }, CallingMode.Nonblocking);
        }

        /// <summary>
        /// Focus sweeps on the reference tiles B1_1 then G1_1, with the gauge taken from its
        /// location when one is set and put back at the end.
        /// </summary>
        public IRoboticCmd LaunchAdjustZFocus()
        {
            ZFocusAutoAdjustParams parameters = ReadParameters<ZFocusAutoAdjustParams>(_zFocusParameters);
            CancellationToken token = NewToken(ref _zFocusCancel);
            return _commandManager.Value.RunCmd(() =>
            {
                // An empty or unknown location name gives no gauge, and the robot then goes to
                // each tile without one.
                RoboticLocation? gauge = Enum.TryParse(parameters.GaugeLocation, out RoboticLocation location) ? location : null;
                int index = 0;
                try
                {
                    foreach (RoboticLocation tile in new[] { RoboticLocation.RubyTile_B1_1, RoboticLocation.RubyTile_G1_1 })
                    {
                        // Checked between tiles; returning here still runs the finally block
                        // below.
                        if (token.IsCancellationRequested) return;
                        if (gauge.HasValue)
                            Robot.GrabAndMoveChipToTile(gauge.Value, tile, parameters.ZOffsetPickUpGauge, 0, CallingMode.Blocking, true);
                        else
                            Robot.GoToLocation(tile, false, CallingMode.Blocking, true);
                        // Centred on each tile's stored Z. The shared index keeps numbering across
                        // tiles: with 5 images each, the second tile's images are 5 to 9.
                        RunZFocusSweep(parameters, Robot.GetRoboticLocationPosition(tile).Z, (FlashLedsID)parameters.Channel, parameters.Current, ref index, token);
                    }
                }
                finally
                {
                    // Runs after success, error or cancellation alike, so the gauge is put back or
                    // the robot leaves the tiles.
                    if (gauge.HasValue)
                        Robot.MoveDropHeldChip(gauge.Value, MovementSet.ScanChip, parameters.ZOffsetPickUpGauge, CallingMode.Blocking, true);
                    else
                        Robot.MoveToFlyingPosition(CallingMode.Blocking, true);
                }
            }, CallingMode.Nonblocking);
        }

        private void RunZFocusSweep(ZFocusAutoAdjustParams parameters, float zCenter, FlashLedsID led, int current, ref int index, CancellationToken token)
        {
            // At least two images, so the step below never divides by zero.
            int count = Math.Max(2, parameters.ImageCaptureNumber);
            // For example, ZRange 4 with 5 images gives a step of 1 and positions from the centre
            // minus 2 to the centre plus 2.
            float step = parameters.ZRange / (count - 1);
            for (int i = 0; i < count && !token.IsCancellationRequested; i++)
            {
                float z = zCenter - parameters.ZRange / 2f + i * step;
                Robot.AxisDrivers.Z.AbsoluteMoveMm(z, CallingMode.Blocking, true);
                // A zero or negative delay skips the pause.
                if (parameters.DelayCapture > 0) Thread.Sleep(parameters.DelayCapture);

                // The same image is scored, saved and reported, so the saved file matches the
                // notified point.
                RawImage<byte> image = Optical.TakePhoto(null, parameters.Exposure, parameters.Gain, current, led);
                float score = _imageProcessingManager.Value.CalculateFocusScore(image, parameters.ROI_X, parameters.ROI_Y,
                    parameters.ROI_Width, parameters.ROI_Height, parameters.BlurringFilterRadius);
                _imageFileManager.Value.SaveAutoAdjustFocusImage(image, false, (int)led, index, new GenericMetadata(_metaDataInstrument.Value));

                // The index goes up once per image, through the caller's variable.
                NewFocusPointCalculated?.Invoke(z, score, index++);
            }
        }

        public void StopZFocusSequence()
        {
            // Sets only the current token; a sweep checks it between images.
            _zFocusCancel.Cancel();
            // The robot is not resolved just to stop it when no sweep could have used it.
            if (_robot.IsValueCreated)
            {
                RunAndNotify(() => Robot.AxisDrivers.Z.SoftStopAndHold(CallingMode.Blocking));
            }
        }

        public void StopFlatFieldSequence()
        {
            _flatFieldCancel.Cancel();
            // The LED axis is stopped only when the optical module already exists.
            if (_optical.IsValueCreated)
            {
                RunAndNotify(() => LedsBlock.LedsAxisDriver.SoftStopAndHold(CallingMode.Blocking));
            }
        }

        private static CancellationToken NewToken(ref CancellationTokenSource source)
        {
            // The earlier source is replaced; calls to the Stop methods then cancel only the
            // latest launch.
            source = new CancellationTokenSource();
            return source.Token;
        }

        /// <summary>
        /// For the selected LED, or every LED configured under "Optical.FlatFieldCalibration.":
        /// captures the images out of focus, builds the flat field, checks the corrected image and
        /// raises the progress and the new correction.
        /// </summary>
        public IRoboticCmd LaunchFlatFieldCalibration(FlashLedsID? selectedLed)
        {
            FlatFieldCalibrationParams parameters = ReadParameters<FlatFieldCalibrationParams>(_flatFieldParameters);
            // An LED is calibrated only when its Exposure setting exists. With no LED selected,
            // every such LED is taken, NA excepted.
            parameters.ChannelParams = Enum.GetValues<FlashLedsID>()
                .Where(led => led != FlashLedsID.NA && (selectedLed == null || led == selectedLed)
                              && FindParameter($"{_flatFieldParameters}{led}.Exposure") != null)
                .ToDictionary(led => led, led => ReadParameters<FlatFieldCalibrationChannelParams>($"{_flatFieldParameters}{led}."));
            // Throws to the caller before queuing when no LED qualifies.
            if (parameters.ChannelParams.Count == 0)
            {
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, $"No flat field parameters for {selectedLed?.ToString() ?? "any LED"}");
            }

            CancellationToken token = NewToken(ref _flatFieldCancel);
            return _commandManager.Value.RunCmd(() =>
            {
                // For example, two LEDs with 10 images each give 20 progress steps, numbered 1 to
                // 20 before each capture.
                int stepCount = parameters.ChannelParams.Count * parameters.ImageNumber;
                int currentStep = 0;
                // The current Z is taken as the focus and restored in the finally block.
                float zFocus = Robot.AxisDrivers.Z.GetPositionMm();
                try
                {
                    // The images are taken out of focus, ZOffsetBlurry away from the focus.
                    Robot.AxisDrivers.Z.AbsoluteMoveMm(zFocus + parameters.ZOffsetBlurry, CallingMode.Blocking, true);
                    foreach ((FlashLedsID led, FlatFieldCalibrationChannelParams channel) in parameters.ChannelParams)
                    {
                        var images = new List<RawImage<byte>>();
                        for (int i = 0; i < parameters.ImageNumber; i++)
                        {
                            // Cancelling drops the images of the LED in progress without
                            // calibrating it; LEDs already done keep their result.
                            if (token.IsCancellationRequested) return;
                            FlatFieldCalibrationProgress?.Invoke(new FlatFieldCalibrationProgressPoco
                            {
                                CurrentStep = ++currentStep,
                                StepCount = stepCount,
                                ChannelCalibrationCount = parameters.ChannelParams.Count,
                                LedInProgress = led.ToString(),
                            });
                            if (parameters.DelayCapture > 0) Thread.Sleep(parameters.DelayCapture);
                            images.Add(Optical.TakePhoto(null, channel.Exposure, channel.Gain, channel.Current, led));
                        }
                        // Called once per LED, after all its images have been captured.
                        CalibrateFlatField(parameters, led, images);
                    }
                }
                finally
                {
                    // Runs after success, error or cancellation alike.
                    Robot.AxisDrivers.Z.AbsoluteMoveMm(zFocus, CallingMode.Blocking, true);
                }
            }, CallingMode.Nonblocking);
        }

        private void CalibrateFlatField(FlatFieldCalibrationParams parameters, FlashLedsID led, List<RawImage<byte>> images)
        {
            IImageProcessingManager processing = _imageProcessingManager.Value;
            RawImage<byte> flatField = processing.GenerateFlatFieldImage(images, parameters.RatioMaxMinLimit, parameters.ScaleFactoryLuminosity,
                out float ratioMaxMin, out bool acceptableRatio, out int average, out bool acceptableAverage);
            RawImage<float> coefficients = processing.CalculateFlatFieldCoefficientsFromIlluminationFile(flatField);
            // The first image is corrected and checked, so at least one image is needed.
            RawImage<byte> corrected = processing.ApplyCorrectionOnImage(images[0], null, coefficients);
            processing.CheckImageHomogeneity(corrected, parameters.SaturatedPixelsLimit, parameters.CVHomogeneityLimit,
                out (float Value, bool IsAcceptable) saturated, out (float Value, bool IsAcceptable) homogeneity);

            // Accepted only when all four checks pass. The image is saved with the negation of
            // this flag, and the event reports each check.
            bool accepted = acceptableRatio && acceptableAverage && saturated.IsAcceptable && homogeneity.IsAcceptable;
            _imageFileManager.Value.SaveFlatFieldImage(flatField, !accepted, (int)led, images.Count, new GenericMetadata(_metaDataInstrument.Value));

            FlatFieldCalibrationNewCorrection?.Invoke(new FlatFieldNewCorrectionPoco
            {
                Image = flatField,
                Channel = led,
                ImageMaxRatio = ratioMaxMin,
                AcceptableRatio = acceptableRatio,
                ImageAverage = average,
                AcceptableAverageValue = acceptableAverage,
                SaturatedPixelsRatio = saturated.Value,
                AcceptableSaturatedPixelsRatio = saturated.IsAcceptable,
                CVHomogeneity = homogeneity.Value,
                AcceptableCVHomogeneity = homogeneity.IsAcceptable,
            });
        }

        /// <summary>
        /// Measures the pixel ratio with the "Optical.RatioMeasurement." settings; the result is
        /// read with IOpticalModule.GetCalculatedRatioInfo and stored only on request.
        /// </summary>
        public IRoboticCmd LaunchRatioMeasurement()
        {
            // Parameters are read before queuing, so a missing one throws to the caller at once.
            RatioMeasurementParams parameters = ReadParameters<RatioMeasurementParams>(_ratioParameters);
            return _commandManager.Value.RunCmd(() => Optical.MeasureRatioOnImage(parameters), CallingMode.Nonblocking);
        }

        #endregion
    }
}
