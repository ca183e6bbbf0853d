/*
 * Adapts the global instrument object to the remote communication interface in both directions.
 * Client calls are forwarded to the instrument, and longer sequences such as focus, flat-field and
 * ratio runs come back as a RoboticCmdPoco tracked by command id. Instrument events are subscribed
 * in the constructor and re-raised as this class's events. Single values such as a state, mode or
 * serial number are wrapped in an InstrumentPoco that carries only that field, and the finalizer
 * removes the same nine handlers. Amplification progress for both thermocyclers is gathered into
 * one poco, with missing totals replaced by zeros.
 */
using CommonDataEnumTypes;
using CommonException.Extensions;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Server;
using Robotic.Robot;
using System;

namespace Robotic.Communication
{
    public class ServerGlobalInstrument : ServerModuleBase, IGlobalInstrumentCommunication
    {

        private readonly IGlobalInstrument _globalInstrument;

        /// <summary>
        /// Each of these carries an InstrumentPoco in which only the field matching the event is
        /// set; the other fields keep their defaults.
        /// </summary>
        public event Action<InstrumentPoco> InstrumentStateChanged;
        public event Action<InstrumentPoco> InstrumentModeChanged;
        public event Action<InstrumentPoco> ShutdownStateChanged;
        public event Action<InstrumentPoco> SerialNumberChanged;
        public event Action<RoboticPoco> ThermocyclingStatusChanged;
        public event Action<ExceptionPoco> ExceptionOccured;
        public event Action<ZFocusPoco> NewFocusPointCalculated;
        public ServerGlobalInstrument(IGlobalInstrument robotic, IServerProxy serverProxy)
            : base(serverProxy)
        {
            _globalInstrument = robotic;

            // Forwarding is tied to construction, so events the instrument raised before this
            // object was built are not relayed.
            _globalInstrument.InstrumentStateChanged += OnInstrumentStateChanged;
            _globalInstrument.InstrumentModeChanged += OnInstrumentModeChanged;
            _globalInstrument.ShutdownStateChanged += OnShutdownStateChanged;
            _globalInstrument.SerialNumberChanged += OnSerialNumberChanged;
            _globalInstrument.ThermocyclingStatusChanged += OnThermocyclingStateChange;
            _globalInstrument.ExceptionOccured += OnExceptionOccured;
            _globalInstrument.FlatFieldCalibrationProgress += OnFlatFieldCalibrationProgress;
            _globalInstrument.FlatFieldCalibrationNewCorrection += OnFlatFieldCalibrationNewCorrectionArrived;
            _globalInstrument.NewFocusPointCalculated += OnNewFocusPointCalculated;
        }
        /// <summary>
        /// Packs the focus position, score and point index into one ZFocusPoco for clients.
        /// </summary>
        private void OnNewFocusPointCalculated(float z, float score, int indexPt)
        {
            NewFocusPointCalculated?.Invoke(new ZFocusPoco { Position = z, Score = score ,IndexPt = indexPt});
        }

        /// <summary>
        /// Detaches the nine handlers added in the constructor, so the instrument no longer calls
        /// into this object after finalization.
        /// </summary>
        ~ServerGlobalInstrument()
        {
            _globalInstrument.InstrumentStateChanged -= OnInstrumentStateChanged;
            _globalInstrument.InstrumentModeChanged -= OnInstrumentModeChanged;
            _globalInstrument.ShutdownStateChanged -= OnShutdownStateChanged;
            _globalInstrument.SerialNumberChanged -= OnSerialNumberChanged;
            _globalInstrument.ThermocyclingStatusChanged -= OnThermocyclingStateChange;
            _globalInstrument.ExceptionOccured -= OnExceptionOccured;
            _globalInstrument.FlatFieldCalibrationProgress -= OnFlatFieldCalibrationProgress;
            _globalInstrument.FlatFieldCalibrationNewCorrection -= OnFlatFieldCalibrationNewCorrectionArrived;
            _globalInstrument.NewFocusPointCalculated -= OnNewFocusPointCalculated;
        }

        /// <summary>
        /// Flat-field progress and correction pocos are re-raised as the same objects, without
        /// building new ones.
        /// </summary>
        private void OnFlatFieldCalibrationProgress(FlatFieldCalibrationProgressPoco obj)
        {
            FlatFieldCalibrationProgress?.Invoke(obj);
        }
        private void OnFlatFieldCalibrationNewCorrectionArrived(FlatFieldNewCorrectionPoco obj)
        {
            FlatFieldNewCorrection?.Invoke(obj);
        }

        /// <summary>
        /// Public, unlike the other handlers, so it can also be called directly to push an
        /// exception poco to subscribers.
        /// </summary>
        public void OnExceptionOccured(ExceptionPoco exception)
        {
            ExceptionOccured?.Invoke(exception);
        }
        public void RestartController()
        {
            _globalInstrument.RestartController();
        }

        public void StopController()
        {
            _globalInstrument.StopController();
        }

        public void SwitchInstrumentMode()
        {
            _globalInstrument.SwitchInstrumentMode();
        }

        /// <summary>
        /// Always passes false to the instrument, and the remote interface gives clients no way to
        /// choose another value.
        /// </summary>
        public void InitializeAllModules()
        {
            _globalInstrument.InitializeAllModules(false);
        }

        public void StartAll()
        {
            _globalInstrument.StartAll();
        }

        public void StopAll()
        {
            _globalInstrument.StopAll();
        }

        public void PrepareShutdown(bool openDoor)
        {
            _globalInstrument.PrepareForShutdown(openDoor);
        }
        public CommonDataEnumTypes.InstrumentMode InstrumentMode()
        {
            return _globalInstrument.InstrumentMode;
        }
        public InstrumentType InstrumentType()
        {
            return _globalInstrument.InstrumentType;
        }
        public InstrumentState InstrumentState()
        {
            return _globalInstrument.InstrumentState;
        }
        public ShutdownState ShutdownState()
        {
            return _globalInstrument.ShutdownState;
        }

        public string GetSerialNumber()
        {
            return _globalInstrument.SerialNumber;
        }

        /// <summary>
        /// Only SerialNumber is read from the poco; all its other fields are ignored.
        /// </summary>
        public void SetSerialNumber(InstrumentPoco instrumentPoco)
        {
            _globalInstrument.SetSerialNumber(instrumentPoco.SerialNumber);
        }

        /// <summary>
        /// Only DisabledThermocyclerInDB is read from the poco.
        /// </summary>
        public void SetDisabledThermocycler(InstrumentPoco instrumentPoco)
        {
            _globalInstrument.SetDisabledThermocycler(instrumentPoco.DisabledThermocyclerInDB);
        }

        public InstrumentPoco GetDisabledThermocycler()
        {
            // Returns both the setting currently in effect and the one stored in the database, so
            // a client can compare them.
            return new InstrumentPoco
            {
                CurrentDisabledThermocycler = _globalInstrument.GetCurrentDisabledThermocycler(),
                DisabledThermocyclerInDB    = _globalInstrument.GetDisabledThermocyclerFromDB(),
            };
        }

        public void OpenDoor()
        {
            _globalInstrument.OpenDoor();
        }
        public DoorPoco GetDoorProperties()
        {
            return _globalInstrument.GetDoorProperties();
        }

        public  void StartThermoCycleService(RoboticPoco roboticPoco)
        {
            _globalInstrument.StartThermoCycleService(roboticPoco);
        }
        /// <summary>
        /// Only ThermoId is used from the poco, to choose which thermocycler's regulation the
        /// instrument stops.
        /// </summary>
        public void StopThermoCycle(RoboticPoco roboticPoco)
        {
            _globalInstrument.StopThermocyclerRegulation(roboticPoco.ThermoId);
        }

        public void StopFocusSequence()
        {
            _globalInstrument.StopZFocusSequence();
        }

        public void StopFlatFieldSequence()
        {
            _globalInstrument.StopFlatFieldSequence();
        }

        public RoboticCmdPoco LaunchTestZFocus(int currentLed, int selectedLed)
        {
            var robCmd = _globalInstrument.LaunchTestZFocus(currentLed, selectedLed);
            return new RoboticCmdPoco
            {
                IdCmd = robCmd.Id,
                StatusCmd = robCmd.StatusCmd,
                ErrorMessage = robCmd.Exception?.Message,
                ErrorCode = robCmd.Exception.GetManagedExceptionErrorCode()
            };


        }
 
        public RoboticCmdPoco LaunchAdjustZFocus()
        {
            var robCmd = _globalInstrument.LaunchAdjustZFocus();
            return new RoboticCmdPoco
            {
                IdCmd = robCmd.Id,
                StatusCmd = robCmd.StatusCmd,
                ErrorMessage = robCmd.Exception?.Message,
                ErrorCode = robCmd.Exception.GetManagedExceptionErrorCode()
            };
        }
        public RoboticCmdPoco LaunchFlatFieldCalibration(int selectedLed)
        {
            // A selectedLed of -1 reaches the instrument as null; any other value is cast to
            // FlashLedsID.
            var robCmd = _globalInstrument.LaunchFlatFieldCalibration(ConvertIntToFlashLed(selectedLed));
            return new RoboticCmdPoco
            {
                IdCmd = robCmd.Id,
                StatusCmd = robCmd.StatusCmd,
                ErrorMessage = robCmd.Exception?.Message,
                ErrorCode = robCmd.Exception.GetManagedExceptionErrorCode()
            };
        }

        public LicensePoco GetLicenseInfo()
        {
            // Every field uses null-conditional access, so a missing instrument or License yields
            // a poco with all fields null instead of an exception.
            return new LicensePoco()
            {
                Copyright = _globalInstrument?.License?.Copyright,
                InstrumentType = _globalInstrument?.License?.InstrumentType,
                SerialNumber = _globalInstrument?.License?.SerialNumber,
                ExpirationDate = _globalInstrument?.License?.ExpirationDate,
                Thermocyclers = _globalInstrument?.License?.Thermocyclers,
                LevelsInLiftCount = _globalInstrument?.License?.LevelsInLiftCount,
                Channels = _globalInstrument?.License?.Channels,
                IMFPanels = _globalInstrument?.License?.ImfPanel,
            };
        }
        /// <summary>
        /// Raised only from the two flat-field handlers subscribed in the constructor.
        /// </summary>
        public event Action<FlatFieldCalibrationProgressPoco> FlatFieldCalibrationProgress;
        public event Action<FlatFieldNewCorrectionPoco> FlatFieldNewCorrection;

        public RoboticCmdPoco LaunchRatioMeasurement()
        {
            var robCmd = _globalInstrument.LaunchRatioMeasurement();
            return new RoboticCmdPoco
            {
                IdCmd = robCmd.Id,
                StatusCmd = robCmd.StatusCmd,
                ErrorMessage = robCmd.Exception?.Message,
                ErrorCode = robCmd.Exception.GetManagedExceptionErrorCode()
            };
        }
        public TCProgramsProgressPoco GetAmplificationProgress()
        {
            // Queries TC1 and then TC2, reusing res for both. A null endStepIndexes becomes a list
            // of three zeros so clients always receive totals. startStepIndexes is copied as is,
            // including null.
            var poco = new TCProgramsProgressPoco();
            var res = _globalInstrument.GetAmplificationStepsStatus(ThermoID.TC1);
            poco.CurrentStepsCountTC1 = res.startStepIndexes;
            if (res.endStepIndexes == null)
            {
                poco.TotalStepsCountTC1 = new() { 0, 0, 0 };
            }
            else
            {
                poco.TotalStepsCountTC1 = res.endStepIndexes;
            }
            res = _globalInstrument.GetAmplificationStepsStatus(ThermoID.TC2);
            poco.CurrentStepsCountTC2 = res.startStepIndexes;
            if (res.endStepIndexes == null)
            {
                poco.TotalStepsCountTC2 = new() { 0, 0, 0 };
            }
            else
            {
                poco.TotalStepsCountTC2 = res.endStepIndexes;
            }
            // Remaining time is fetched in two separate calls after the step data, so the values
            // are not read at one single instant.
            poco.TimeLeftTC1 = _globalInstrument.GetGlobalCycleDurationLeft(ThermoID.TC1);
            poco.TimeLeftTC2 = _globalInstrument.GetGlobalCycleDurationLeft(ThermoID.TC2);
            return poco;

        }

        /// <summary>
        /// Builds a fresh poco for each event, so subscribers never share one instance across
        /// notifications.
        /// </summary>
        private void OnInstrumentStateChanged(InstrumentState instrumentState)
        {
            var instrumentPoco = new InstrumentPoco
            {
                InstrumentState = instrumentState
            };
            InstrumentStateChanged?.Invoke(instrumentPoco);
        }

        private void OnInstrumentModeChanged(InstrumentMode instrumentMode)
        {
            var instrumentPoco = new InstrumentPoco
            {
                InstrumentMode = instrumentMode
            };
            InstrumentModeChanged?.Invoke(instrumentPoco);
        }

        private void OnShutdownStateChanged(ShutdownState shutdownState)
        {
            var instrumentPoco = new InstrumentPoco
            {
                ShutdownState = shutdownState
            };
            ShutdownStateChanged?.Invoke(instrumentPoco);
        }

        private void OnSerialNumberChanged(string serialNumber)
        {
            var instrumentPoco = new InstrumentPoco
            {
                SerialNumber = serialNumber
            };
            SerialNumberChanged?.Invoke(instrumentPoco);
        }
        private void OnThermocyclingStateChange(RoboticPoco roboticPoco)
        {
            ThermocyclingStatusChanged?.Invoke(roboticPoco);
        }

        /// <summary>
        /// -1 maps to null. Any other int is cast unchecked, so a value with no named FlashLedsID
        /// member still passes through, for example 99 becomes (FlashLedsID)99.
        /// </summary>
        private static FlashLedsID? ConvertIntToFlashLed(int selectedLed)
        {
            if (selectedLed == -1)
            {
                return null;
            }
            else
            {
                return (FlashLedsID)selectedLed;
            }
        }
    }
}
