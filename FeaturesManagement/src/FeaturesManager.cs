/*
 * Tracks whether each instrument feature is Available or InFault, and turns hardware, IMF and
 * instrument-state events into status changes. BindFeaturesObject builds one feature object per
 * Features key, subscribes OnFeatureChangeStatus to each of them, and subscribes several handlers
 * to instrument and IMF events. Handlers call SetAvailable or SetInFault on features. Each
 * resulting FeatureChangeStatus flows back into OnFeatureChangeStatus, which updates the IMF
 * areas, records the change through the supervision DAL, raises FeatureStatusChanged and
 * recomputes the instrument's thermocycling and scanning availability. Query methods read the
 * shared dictionary directly, so a Features value that was not registered throws
 * KeyNotFoundException.
 */
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using CommunicationPocos;
using DalFacade.Library.Interfaces;
using FeaturesManagement.InstrumentFeatures;
using Robotic;
using Robotic.IMF;
using System.Diagnostics;

namespace FeaturesManagement
{
    public class FeaturesManager : IFeaturesManager
    {
        /// <summary>
        /// Global instrument handler
        /// </summary>
        private IGlobalInstrument _instrument;

        /// <summary>
        /// Receives area state updates from UpdateImfAreaState and reports its own faults through
        /// NotifyFeaturesInFault.
        /// </summary>
        private IIMF _imf;

        /// <summary>
        /// Gets one status row per feature at Start and one row per status change in
        /// OnFeatureChangeStatus.
        /// </summary>
        private readonly IDalSupervisionFacade _dalSupervision;

        /// <summary>
        /// Passed to the loading feature, and also used to store the loading-module flag once
        /// robotic shutdown preparation ends.
        /// </summary>
        private readonly IDalRoboticFacade _dalRobotic;

        /// <summary>
        /// Raised without arguments when a feature becomes Available and when the LEDs warmup ends.
        /// The NCT-insertion and internal-temperature handlers also raise it, even right after they
        /// set a fault.
        /// </summary>
        public event Action? NotifyFeatureAvailable;

        /// <summary>
        /// Dictionnary of one instances of every IFeature instanciated in the instrument
        /// </summary>
        private Dictionary<Features, IFeature> _features = new();

        /// <summary>
        /// Raised once per status change of any registered feature, with the change packed into a
        /// FeaturePoco, before the instrument's availability flags are recomputed.
        /// </summary>
        public event Action<FeaturePoco>? FeatureStatusChanged;

        public FeaturesManager(IGlobalInstrument globalInstrument, IIMF imf, IDalSupervisionFacade dalSupervision, IDalRoboticFacade dalRobotic)
        {
            _instrument = globalInstrument;
            _imf = imf;
            _dalSupervision = dalSupervision;
            _dalRobotic = dalRobotic;

            // Must come after the assignments above, because the feature constructors and the
            // event subscriptions dereference _instrument and _imf.
            BindFeaturesObject();
        }

        /// <summary>
        /// Check if Feature is in Available state
        /// </summary>
        /// <param name="feature">Feature to check</param>
        /// <returns></returns>
        public bool FeatureIsAvailable(Features feature)
        {
            // Throws KeyNotFoundException for a Features value that BindFeaturesObject did not
            // register.
            return _features[feature].Status == FeatureStatus.Available;
        }

        public void SetFeatureInFault(IManagedException ex, Features feature)
        {
            // Each feature decides how to treat the call. FeatureIMF, for example, keeps its first
            // fault reason and ignores later ones.
            _features[feature].SetInFault(ex);
        }

        /// <summary>
        /// Get feature in feature dictionnary
        /// </summary>
        /// <param name="feature">Feature to get</param>
        /// <returns></returns>
        public IFeature GetFeature(Features feature)
        {
            return _features[feature];
        }
        public List<IFeature> GetFeatures()
        {
            // Copies the values into a new list, so callers can filter or change it without
            // touching the registry. The order follows dictionary enumeration.
            List<IFeature> features = new List<IFeature>();
            foreach (KeyValuePair<Features, IFeature> keyValuePair in _features)
            {
                features.Add(keyValuePair.Value);
            }
            return features;
        }

        public List<IFeature> GetFeatures(FeatureStatus status)
        {
            // Rebuilds the full list on each call; UpdateImfAreaState calls this up to three times
            // per update.
            return GetFeatures().Where(f => f.Status == status).ToList();
        }

        public void Start()
        {
            // Writes a baseline row for every registered feature with its current status and empty
            // error and message strings; later rows come from OnFeatureChangeStatus.
            foreach (Features feature in _features.Keys) 
            {
                _dalSupervision.InsertFeaturesStatusChanged(feature, _features[feature].Status, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Acknowledge Feature in Fault
        /// </summary>
        /// <param name="feature">Feature to Acknowledge</param>
        public void AcknowledgeFeatureInFault(Features feature)
        {
            // Both checks must pass, so an Available or non-acknowledgeable feature is left
            // untouched. For features derived from FeatureBase, Acknowledge only schedules
            // AcknowledgeTask on a background task, so the status has not changed yet when this
            // returns.
            if (_features[feature].Status == FeatureStatus.InFault && _features[feature].Acknowledgeable)  
            {
                _features[feature].Acknowledge();
            }
        }

        /// <summary>
        /// Check if two condition to allow thermocyling is fullfil
        /// </summary>
        /// <param name="TC">Thermocycling active</param>
        /// <returns></returns>
        public bool IsThermocyclerReady(ThermoID TC)
        {
            // All six features of the chosen thermocycler must be Available, and the instrument
            // must not report that thermocycler as disabled; evaluation stops at the first failing
            // check. Example: TC1 with every feature Available but GetCurrentDisabledThermocycler
            // returning TC1 gives false for TC1, while TC2 is unaffected. Any other ThermoID gives
            // false.
            switch (TC)
            {
                case ThermoID.TC1:
                    return (_features[Features.PressureTC1].Status == FeatureStatus.Available &&  
                        _features[Features.HeatingPlatesTC1].Status == FeatureStatus.Available &&
                        _features[Features.ThermoPowerSupplyTC1].Status == FeatureStatus.Available &&
                        _features[Features.LidLockTC1].Status == FeatureStatus.Available &&
                        _features[Features.ThermalFuseTC1].Status == FeatureStatus.Available &&
                        _features[Features.LidTC1].Status == FeatureStatus.Available 
                        && _instrument.GetCurrentDisabledThermocycler() != ThermoID.TC1);
                case ThermoID.TC2:
                    return (_features[Features.PressureTC2].Status == FeatureStatus.Available &&
                        _features[Features.HeatingPlatesTC2].Status == FeatureStatus.Available &&
                        _features[Features.ThermoPowerSupplyTC2].Status == FeatureStatus.Available &&
                        _features[Features.LidLockTC2].Status == FeatureStatus.Available &&
                        _features[Features.ThermalFuseTC2].Status == FeatureStatus.Available &&
                        _features[Features.LidTC2].Status == FeatureStatus.Available
                        && _instrument.GetCurrentDisabledThermocycler() != ThermoID.TC2);
                default:
                    return false;

            }
        }

        public bool IsOpticalReadyForScanning()
        {
            // Checks the status only. IsReadyForScanning uses this method, so scanning
            // availability does not wait for the LED warmup.
            return _features[Features.Optical].Status == FeatureStatus.Available;  
        }

        public bool IsOpticalWarmupReadyForScanning()
        {
            // WarmupDone is read live from the LEDs block rather than stored in a feature.
            // LedsWarmupStatusChanged only raises NotifyFeatureAvailable, so subscribers can query
            // this again.
            return _features[Features.Optical].Status == FeatureStatus.Available && _instrument.Optical.LedsBlock.WarmupDone;
        }

        /// <summary>
        /// Check if internal temperature status is incorrect
        /// </summary>
        /// <returns></returns>
        public bool IsInternalTemperatureExcessive()
        {
            // Only the excessive feature counts; the warning feature being in fault does not make
            // this true.
            return _features[Features.InternalTemperatureExcessive].Status == FeatureStatus.InFault; 
        }

        public bool IsLoadingModuleInFault()
        {
            // True as soon as any one of the four loading-related features is in fault.
            return _features[Features.Loading].Status == FeatureStatus.InFault || _features[Features.LoadingTwoChipPlatesInserted].Status == FeatureStatus.InFault ||
                _features[Features.LoadingModuleOutput].Status == FeatureStatus.InFault || _features[Features.LoadingChipPlateRemoved].Status == FeatureStatus.InFault;
        }

        /// <summary>
        /// Subscribe to events of every feature
        /// add event from instrument layer
        /// </summary>
        private void SubFeaturesEvent()
        {
            foreach (KeyValuePair<Features, IFeature> keyValuePair in _features)
            {
                // Every registered feature reports to the same handler, which is the single place
                // where status changes are recorded and broadcast.
                keyValuePair.Value.FeatureChangeStatus += OnFeatureChangeStatus;
            }

            //Subscribe to WarmupEnded event of the leds block
            _instrument.Optical.LedsBlock.WarmupEnded += LedsWarmupStatusChanged;

            //Subscribe to OnLoadingNctBadInsertion event
            _instrument.Loading.NctBadInsertion += OnLoadingNctBadInsertion;

            //Subscribe to InternalTemperatureStatusChanged event of PressureCheck
            _instrument.Pressure.PressureCheck.InternalTemperatureStatusChanged += OnInternalTemperatureStatusChanged;

            //Subscribe to LedTemperatureStatusChanged event of Optical
            _instrument.LedsBlock.LedTemperatureStatusChanged += OnLedTemperatureStatusChanged;

            //Subscribe to ManagedExceptionOccured event of Instrument and associate feature in fault in consequence
            _instrument.ManagedExceptionOccured += OnManagedExceptionOccured;

            //Subscribe to AfterRoboticPrepareForShutdown event to save the loading module flag in database
            _instrument.AfterRoboticPrepareForShutdown += OnPrepareForShutdownEnded;

            // Instrument state changes only refresh the IMF areas; they never change a feature
            // status.
            _instrument.InstrumentStateChanged += OnInstrumentStateChanged;

            _imf.NotifyFeaturesInFault += OnImfNotifyFeatureInFault;

            //Subscribe to ManagedExceptionOccured event managed by pressure class
            _instrument.Pressure.ManagedExceptionOccured += OnManagedExceptionOccured;

            //Subscribe to ManagedExceptionOccured event managed by loading class
            _instrument.Loading.ManagedExceptionOccured += OnManagedExceptionOccured;

            //Subscribe to ManagedExceptionOccured event managed by door class
            _instrument.Door.ManagedExceptionOccured += OnManagedExceptionOccured;

            //Subscribe to ManagedExceptionOccured event managed by leds block class
            _instrument.LedsBlock.ManagedExceptionOccured += OnManagedExceptionOccured;
        }

        /// <summary>
        /// Unsubscribe to events of every feature
        /// </summary>
        private void UnsubFeaturesEvent()
        {
            // On the first call from the constructor the dictionary is still empty, so this loop
            // does nothing. On a later rebind it detaches the old feature objects before the
            // dictionary is cleared.
            foreach (KeyValuePair<Features, IFeature> keyValuePair in _features)
            {
                keyValuePair.Value.FeatureChangeStatus -= OnFeatureChangeStatus;
            }

            //Unsubscribe to WarmupEnded event of the leds block
            _instrument.Optical.LedsBlock.WarmupEnded -= LedsWarmupStatusChanged;

            //Unsubscribe to OnLoadingNctBadInsertion event
            _instrument.Loading.NctBadInsertion -= OnLoadingNctBadInsertion;

            //Unsubscribe to InternalTemperatureStatusChanged event of PressureCheck
            if (_instrument.Pressure.PressureCheck != null)
            {
                _instrument.Pressure.PressureCheck.InternalTemperatureStatusChanged -= OnInternalTemperatureStatusChanged;
            } 

            //Unsubscribe to LedTemperatureStatusChanged event of Optical
            _instrument.LedsBlock.LedTemperatureStatusChanged -= OnLedTemperatureStatusChanged;

            // Mirrors the subscriptions in SubFeaturesEvent, so calling BindFeaturesObject again
            // does not attach the same handler twice.
            _instrument.ManagedExceptionOccured -= OnManagedExceptionOccured;
            _instrument.AfterRoboticPrepareForShutdown -= OnPrepareForShutdownEnded;
            _instrument.InstrumentStateChanged -= OnInstrumentStateChanged;
            _imf.NotifyFeaturesInFault -= OnImfNotifyFeatureInFault;

            // Unsubscribe all object ManagedExceptionOccured event
            _instrument.Pressure.ManagedExceptionOccured -= OnManagedExceptionOccured;
            _instrument.Loading.ManagedExceptionOccured -= OnManagedExceptionOccured;
            _instrument.Door.ManagedExceptionOccured -= OnManagedExceptionOccured;
            _instrument.LedsBlock.ManagedExceptionOccured -= OnManagedExceptionOccured;
        }

        private void OnFeatureChangeStatus(Features feature, FeatureStatus status, ErrorCodes error, string msg, bool acknowledgeable, FeatureLevel level)
        {
            try
            {
                // The IMF update and the DAL insert share one try block. If the IMF update throws,
                // the insert is skipped, but the warning is only traced and execution continues to
                // FeatureStatusChanged and the availability update.
                UpdateImfAreaState(_instrument.InstrumentState);
                // The X format on an enum prints its underlying value in hexadecimal, zero-padded
                // to the width of that type.
                _dalSupervision.InsertFeaturesStatusChanged(feature, status, $"0x{error:X}", msg);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"{nameof(OnFeatureChangeStatus)} - {ex.Message} - {feature} {status} 0x{error:X}");
            }

            FeaturePoco featurePoco = new()
            {
                Feature = feature,
                Status = status,
                Error = error,
                ErrorMessage = msg,
                Acknowledgeable = acknowledgeable,
                Level = level
            };
            FeatureStatusChanged?.Invoke(featurePoco);


            // A Loading change also drives LoadingChipPlateRemoved. The SetAvailable or SetInFault
            // call there raises its own FeatureChangeStatus and re-enters this method before this
            // outer call reaches the availability update.
            if (feature == Features.Loading)
            {
                OnFeatureLoadingChange(status, error, msg, acknowledgeable);
            }

            //Update Availability status
            _instrument.AvailableForThermocycling = IsReadyForThermocycling();
            _instrument.AvailableForScanning = IsReadyForScanning();

            // A change to InFault does not raise NotifyFeatureAvailable here.
            if (status == FeatureStatus.Available)
            {
                NotifyFeatureAvailable?.Invoke();
            }
        }

        /// <summary>
        /// Feature Loading module change status event from instrument loading event
        /// </summary>
        /// <param name="status">Feature status</param>
        /// <param name="error">Feature error</param>
        private void OnFeatureLoadingChange(FeatureStatus status, ErrorCodes error, string msg, bool acknowledgeable)
        {
            // When the loading module becomes Available, the chip-plate-removed feature is cleared
            // with it.
            if (status == FeatureStatus.Available)
            {
                _features[Features.LoadingChipPlateRemoved].SetAvailable();
                return;
            }

            // Masking keeps only the bits that select a loading hardware move fault. If they equal
            // the actuator fault, the chip-plate-removed feature takes the same exception as the
            // loading feature. Any other loading fault leaves it as it is.
            if ((error & ErrorCodes.MaskDevicesLoadingHardwareMove) == ErrorCodes.RoboticHwExceptionLoadingMoveActuatorFault)
            {
                _features[Features.LoadingChipPlateRemoved].SetInFault(_features[Features.Loading].ReasonInFault);
                return;
            }
        }

        /// <summary>
        /// method associate to ledsWarmupEnded event:
        /// </summary>
        private void LedsWarmupStatusChanged()
        {
            //We just notify the state of feature changes, we don't handle it here!
            NotifyFeatureAvailable?.Invoke();
        }

        /// <summary>
        /// Method set Loading feature to true or false
        /// </summary>
        /// <param name="badlyInserted"></param>
        private void OnLoadingNctBadInsertion(bool badlyInserted)
        {
            // True puts the two-plates feature in fault with BadNctInsertion; false clears it.
            if (badlyInserted)
                _features[Features.LoadingTwoChipPlatesInserted].SetInFault(new ManagedException(ErrorCodes.BadNctInsertion, "Bad Chip plate inserted"));
            else
                _features[Features.LoadingTwoChipPlatesInserted].SetAvailable();

            NotifyFeatureAvailable?.Invoke();
        }

        /// <summary>
        /// Method set InternalTemperature checking
        /// </summary>
        /// <param name="errorCode"></param>
        private void OnInternalTemperatureStatusChanged(ErrorCodes? errorCode)
        {
            // Null, or any code other than the two handled below, clears both features, so at most
            // one of them is in fault after this runs. Example: InternalTemperatureWarning puts
            // the warning feature in fault and keeps the excessive one Available; a later null
            // clears the warning.
            if (errorCode == null)
            {
                _features[Features.InternalTemperatureWarning].SetAvailable();
                _features[Features.InternalTemperatureExcessive].SetAvailable();
            }
            else
            {
                switch (errorCode)
                {
                    // Although it is written first, default only catches codes that match neither
                    // case below, since case order does not affect matching in C#.
                    default:
                        _features[Features.InternalTemperatureWarning].SetAvailable();
                        _features[Features.InternalTemperatureExcessive].SetAvailable();
                        break;
                    // The warning feature has Warning level, so when it is the only fault,
                    // UpdateImfAreaState reports FeatureInWarning rather than FeatureInFault.
                    case ErrorCodes.InternalTemperatureWarning:
                        //Warning just inform the user that the internal temperature is increase and that instruments can do that action
                        _features[Features.InternalTemperatureWarning].SetInFault(new ManagedException(ErrorCodes.InternalTemperatureWarning, "Internal temperature warning"));
                        // Both features are set on every call, even when unchanged. The
                        // FeatureBase methods raise FeatureChangeStatus each time, so each call
                        // records a status row per feature.
                        _features[Features.InternalTemperatureExcessive].SetAvailable();
                        break;
                    case ErrorCodes.InternalTemperatureExcessive:
                        //Error block instruments different action
                        _features[Features.InternalTemperatureWarning].SetAvailable();
                        _features[Features.InternalTemperatureExcessive].SetInFault(new ManagedException(ErrorCodes.InternalTemperatureExcessive, "Excessive internal temperature"));
                        break;
                }
            }

            NotifyFeatureAvailable?.Invoke();
        }


        private void OnLedTemperatureStatusChanged(ErrorCodes? errorCode)
        {
            // Any non-null code puts Optical in fault with ErrorLedNotWork rather than the
            // received code, which removes scanning availability through OnFeatureChangeStatus.
            if (errorCode == null)
            {
                _features[Features.Optical].SetAvailable();
            }
            else
            {
                _features[Features.Optical].SetInFault(new ManagedException(ErrorCodes.ErrorLedNotWork, "Optical module failure"));
            }
        }

        /// <summary>
        /// Set Feature in fault depend on particular managedException code occured
        /// </summary>
        /// <param name="managedException"></param>
        private void OnManagedExceptionOccured(IManagedException managedException)
        {
            // These checks are independent ifs, so one exception can fault Instrument by exact
            // code and also fault another feature by its class below. FeatureInstrument makes the
            // Instrument fault acknowledgeable only for FwDeviceNotResponding.
            if (managedException.Code == ErrorCodes.InstrumentCtrlTempThermo1Overtemperature ||
                managedException.Code == ErrorCodes.InstrumentCtrlTempThermo2Overtemperature)
            {
                _features[Features.Instrument].SetInFault(managedException);
            }

            if (managedException.Code == ErrorCodes.OutsideOpenCoverLimitsInInternalPressureTest)
                _features[Features.Instrument].SetInFault(managedException);

            if (managedException.Code == ErrorCodes.OpticalModuleCouldntInitializeAfterHardwareError ||
                managedException.Code == ErrorCodes.OpticalModuleFanError ||
                managedException.Code == ErrorCodes.AbnormalLedTemperature ||
                managedException.Code == ErrorCodes.AbnormalCurrentLed)
            {
                _features[Features.Instrument].SetInFault(managedException);
            }

            if (managedException.Code == ErrorCodes.HardwareDoorErrorWhileOpeningDoor ||
                managedException.Code == ErrorCodes.HardwareDoorErrorWhileClosingDoor ||
                managedException.Code == ErrorCodes.DeviceNotAvailableForShutDown)
            {
                _features[Features.Instrument].SetInFault(managedException);
            }

            // This exact code faults Pressure but does not call StopAll by itself; StopAll runs
            // only if its class bits also equal BaseErrorBoardLoadingPressure.
            if (managedException.Code == ErrorCodes.HardwarePressureTestValueOutOfRange)
                _features[Features.Pressure].SetInFault(managedException);


            // ANDing with MaskClass keeps only the class bits, so every code from one board
            // compares equal to that board's base value.
            ErrorCodes managedExceptionCode = (managedException.Code & ErrorCodes.MaskClass);

            // Each board class faults its features and then calls StopAll unless the instrument is
            // already Stopping, so a shutdown in progress is not started again. In any other
            // state, Stopped included, StopAll is called.
            if (managedExceptionCode == ErrorCodes.BaseErrorBoardLoadingPressure)
            {
                _features[Features.Pressure].SetInFault(managedException);

                // Execute shutdown if shutdown is not in progress.
                if (_instrument.InstrumentState != InstrumentState.Stopping)
                {
                    _instrument.StopAll();
                }
            }

            if (managedExceptionCode == ErrorCodes.BaseErrorBoardRobot)
            {
                // Loading and Robot are both mandatory features, so a robot board fault makes
                // thermocycling and scanning unavailable.
                _features[Features.Loading].SetInFault(managedException);
                _features[Features.Robot].SetInFault(managedException);

                // Execute shutdown if shutdown is not in progress.
                if (_instrument.InstrumentState != InstrumentState.Stopping)
                {
                    _instrument.StopAll();
                }
            }

            if (managedExceptionCode == ErrorCodes.BaseErrorBoardTC1)
            {
                _features[Features.PressureTC1].SetInFault(managedException);

                // Execute shutdown if shutdown is not in progress.
                if (_instrument.InstrumentState != InstrumentState.Stopping)
                {
                    _instrument.StopAll();
                }
            }

            if (managedExceptionCode == ErrorCodes.BaseErrorBoardTC2)
            {
                _features[Features.PressureTC2].SetInFault(managedException);

                // Execute shutdown if shutdown is not in progress.
                if (_instrument.InstrumentState != InstrumentState.Stopping)
                {
                    _instrument.StopAll();
                }
            }

            if (managedExceptionCode == ErrorCodes.BaseErrorBoardIMF)
            {
                // FeatureIMF keeps its first fault reason, so a later IMF exception leaves the
                // recorded reason unchanged.
                _features[Features.IMF].SetInFault(managedException);

                // Execute shutdown if shutdown is not in progress.
                if (_instrument.InstrumentState != InstrumentState.Stopping)
                {
                    _instrument.StopAll();
                }
            }
        }

        private void OnInstrumentStateChanged(InstrumentState instrumentState)
        {
                // Uses the new state carried by the event, whereas OnFeatureChangeStatus reads the
                // instrument's current state.
                UpdateImfAreaState(instrumentState);
        }

        /// <summary>
        /// Set two IMF Areas states depends on InstrumentState and Features in fault
        /// </summary>
        /// <param name="instrumentState"></param>
        private void UpdateImfAreaState(InstrumentState instrumentState)
        {
            // Initializing and Stopping set fixed events. Ready and Stopped choose by faults: no
            // faults gives the plain state event, any Fault-level fault gives FeatureInFault, and
            // otherwise a Warning-level fault gives FeatureInWarning. A fault with any other level
            // sets nothing, and other states leave the areas unchanged. Example: Ready with only
            // the internal-temperature warning in fault gives FeatureInWarning.
            switch (instrumentState)
            {
                case InstrumentState.Initializing:
                    _imf.SetAreasStates(ImfEvent.InstrumentInitializing);
                    break;
                case InstrumentState.Ready:
                    if (GetFeatures(FeatureStatus.InFault).Count() == 0)
                        _imf.SetAreasStates(ImfEvent.InstrumentReady);
                    else if (GetFeatures(FeatureStatus.InFault).Where(x => x.Level == FeatureLevel.Fault).Count() != 0)
                        _imf.SetAreasStates(ImfEvent.FeatureInFault);
                    else if (GetFeatures(FeatureStatus.InFault).Where(x => x.Level == FeatureLevel.Warning).Count() != 0)
                        _imf.SetAreasStates(ImfEvent.FeatureInWarning);
                    break;
                case InstrumentState.Stopping:
                    _imf.SetAreasStates(ImfEvent.InstrumentStopping);
                    break;
                case InstrumentState.Stopped:
                    if (GetFeatures(FeatureStatus.InFault).Count() == 0)
                        _imf.SetAreasStates(ImfEvent.InstrumentStopped);
                    else if (GetFeatures(FeatureStatus.InFault).Where(x => x.Level == FeatureLevel.Fault).Count() != 0)
                        _imf.SetAreasStates(ImfEvent.FeatureInFault);
                    else if (GetFeatures(FeatureStatus.InFault).Where(x => x.Level == FeatureLevel.Warning).Count() != 0)
                        _imf.SetAreasStates(ImfEvent.FeatureInWarning);
                    break;
                default:
                    break;
            }
        }

        private void OnImfNotifyFeatureInFault(IManagedException managedException)
        {
            // FeatureIMF keeps its first fault and is not acknowledgeable, so
            // AcknowledgeFeatureInFault does not clear it.
            _features[Features.IMF].SetInFault(managedException);
        }

        /// <summary>
        /// Method to update data base
        /// </summary>
        private void OnPrepareForShutdownEnded()
        {
            // Stores true only when Loading is Available at the moment robotic shutdown
            // preparation ends.
            _dalRobotic.SetFlagLM(_features[Features.Loading].Status == FeatureStatus.Available);
        }

        private void BindFeaturesObject()
        {
            // Detaches existing handlers first, so that rebinding does not subscribe them twice.
            UnsubFeaturesEvent();

            // These constructors read subsystems such as Pressure, Thermo1, Optical and Loading
            // from _instrument, so it must already be assigned.
            IFeature pressure = new FeaturePressure(_instrument.Pressure);
            IFeature heating1 = new FeatureThermoHeating(ThermoID.TC1);
            IFeature heating2 = new FeatureThermoHeating(ThermoID.TC2);
            IFeature fuse1 = new FeatureThermalFuse(ThermoID.TC1, _instrument);
            IFeature fuse2 = new FeatureThermalFuse(ThermoID.TC2, _instrument);
            IFeature ps1 = new FeatureThermoPowerSupply(ThermoID.TC1, _instrument);
            IFeature ps2 = new FeatureThermoPowerSupply(ThermoID.TC2, _instrument);
            IFeature thermo1 = new FeatureThermocycler(_instrument.Thermo1);
            IFeature thermo2 = new FeatureThermocycler(_instrument.Thermo2);
            IFeature optical = new FeatureOptical(_instrument.Optical);
            IFeature robot = new FeatureRobot(_instrument.Robot);
            IFeature loading = new FeatureLoading(_instrument.Loading, _dalRobotic);
            IFeature workingArea = new FeatureWorkingArea();
            IFeature pressure1 = new FeatureThermoPressure(ThermoID.TC1);
            IFeature pressure2 = new FeatureThermoPressure(ThermoID.TC2);
            IFeature thermoLid1 = new FeatureThermoLid(ThermoID.TC1);
            IFeature thermoLid2 = new FeatureThermoLid(ThermoID.TC2);
            IFeature lidLock1 = new FeatureThermoLidLock(ThermoID.TC1);
            IFeature lidLock2 = new FeatureThermoLidLock(ThermoID.TC2);
            IFeature loadingModuleInput = new FeatureLoadingModuleInput();
            IFeature loadingModuleOutput = new FeatureLoadingModuleOutput();
            IFeature loadingTwoNct = new FeatureLoadingTwoNctInserted();
            IFeature loadingNctPresenceCheck = new FeatureLoadingNctRemoved(_instrument.Loading);
            IFeature internalTemperatureWarning = new FeatureInternalTemperatureWarning();
            IFeature internalTemperatureExcessive = new FeatureInternalTemperatureExcessive();
            IFeature featureInstrument = new FeatureInstrument();
            IFeature featureImf = new FeatureIMF();

            // After Clear, Add throws ArgumentException if two instances report the same Feature
            // value, so each key maps to exactly one of the 27 instances.
            _features.Clear();
            _features.Add(pressure.Feature, pressure);
            _features.Add(heating1.Feature, heating1);
            _features.Add(heating2.Feature, heating2);
            _features.Add(fuse1.Feature, fuse1);
            _features.Add(fuse2.Feature, fuse2);
            _features.Add(ps1.Feature, ps1);
            _features.Add(ps2.Feature, ps2);
            _features.Add(thermo1.Feature, thermo1);
            _features.Add(thermo2.Feature, thermo2);
            _features.Add(robot.Feature, robot);
            _features.Add(optical.Feature, optical);
            _features.Add(loading.Feature, loading);
            _features.Add(workingArea.Feature, workingArea);
            _features.Add(pressure1.Feature, pressure1);
            _features.Add(pressure2.Feature, pressure2);
            _features.Add(thermoLid1.Feature, thermoLid1);
            _features.Add(thermoLid2.Feature, thermoLid2);
            _features.Add(lidLock1.Feature, lidLock1);
            _features.Add(lidLock2.Feature, lidLock2);
            _features.Add(loadingModuleInput.Feature, loadingModuleInput);
            _features.Add(loadingModuleOutput.Feature, loadingModuleOutput);
            _features.Add(loadingTwoNct.Feature, loadingTwoNct);
            _features.Add(loadingNctPresenceCheck.Feature, loadingNctPresenceCheck);
            _features.Add(internalTemperatureWarning.Feature, internalTemperatureWarning);
            _features.Add(internalTemperatureExcessive.Feature, internalTemperatureExcessive);
            _features.Add(featureInstrument.Feature, featureInstrument);
            _features.Add(featureImf.Feature, featureImf);

            // Subscribing after the dictionary is filled attaches OnFeatureChangeStatus to each
            // new instance.
            SubFeaturesEvent();
        }

        /// <summary>
        /// Check if both thermocycler or each of it is ready
        /// </summary>
        /// <returns></returns>
        private bool IsReadyForThermocycling()
        {

            // Example: Robot, Loading, LoadingChipPlateRemoved and Pressure Available, with TC1
            // ready and the TC2 lid in fault, gives true; one ready thermocycler is enough.
            return AreMandatoriesFeaturesReady() && (IsThermocyclerReady(ThermoID.TC1) || IsThermocyclerReady(ThermoID.TC2));
        }

        /// <summary>
        /// Check if Optical feature ready
        /// </summary>
        /// <returns></returns>
        private bool IsReadyForScanning()
        {
            // Uses the optical status alone, without the LED warmup.
            return AreMandatoriesFeaturesReady() && IsOpticalReadyForScanning();
        }

        /// <summary>
        /// Check if the list of features are all in the right State
        /// </summary>
        /// <returns></returns>
        private bool AreMandatoriesFeaturesReady()
        {
            // These four gate both thermocycling and scanning; any one of them not Available makes
            // both false.
            return _features[Features.Robot].Status == FeatureStatus.Available &&
                   _features[Features.Loading].Status == FeatureStatus.Available &&
                   _features[Features.LoadingChipPlateRemoved].Status == FeatureStatus.Available &&
                   _features[Features.Pressure].Status == FeatureStatus.Available;
        }
    }
}
