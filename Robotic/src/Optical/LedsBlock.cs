/*
 * Drives the optical LED block: it moves a motorized axis to place a chosen flash LED, sends
 * flash, camera-trigger, white-LED and temperature-regulation commands to the LED board, and
 * checks the board's measurement of each flash. LoadParameters must run before moves or flashes,
 * because it fills the per-LED feature table (board index, current, voltage points, gain,
 * exposure, Z offset) and the axis position table that the move and flash methods look up by LED.
 * TrigSignalForCamera stores a timeout that WaitFlashPulseTerminated later uses, and
 * CheckAndSaveCurrents reads back what the board measured for that pulse. A background task polls
 * LED temperature, ends warm-up and raises status events, while the save methods write adjusted
 * values to the parameter store and reload everything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Drawing; //Just for control purpose
using System.Globalization;
using CommonData.Managers.EnvironmentHelpers;
using CommonDataEnumTypes;
using Parameters.Manager;
using Parameters.Interface;
using Robotic.BoardCommunication;
using Robotic.BoardCommunication.Data;
using CommonException;
using CommonException.Data;
using Robotic.RoboticCommand;
using Robotic.Optical.PowerMeter;

namespace Robotic.Optical
{
    /// <summary>
    /// Class handling sub module 'Leds Block'
    /// Part of 'Optical Module'
    /// </summary>
    public class LedsBlock : ILedsBlock, ISubModule
    {
        #region private properties
        private InstrumentType _instrumentType;
        private IParametersManager _parametersManager;
        private IRoboticCmdManager _cmdManager;
        /// <summary>
        /// Power meter consulted only for its serial number, which UpdateTPM_SerialIfConnected
        /// copies into the parameter store whenever an adjusted current or position is saved.
        /// </summary>
        private readonly IPowerMeter _powerMeter;
        /// <summary>
        /// Parent module kept with its optical interface type; the Module setter casts to it, so
        /// assigning a module of another type throws InvalidCastException.
        /// </summary>
        private IOpticalModule _module;
        /// <summary>
        /// Leds axis 
        /// </summary>
        private IAxisDriver _ledsAxisDriver;
        /// <summary>
        /// Leds board
        /// </summary>
        private IBoardDriver _ledsBoardDriver;
        /// <summary>
        /// Stopwatch for warmup
        /// </summary>
        private Stopwatch swWarmup = new Stopwatch();
        /// <summary>
        /// Timeout for warmup
        /// </summary>
        private int _warmupTimeout;
        /// <summary>
        /// Flag indicating if warmup is done
        /// </summary>
        private bool _warmupDone = false;
        /// <summary>
        /// Dictionnary containing the axis position of each Led
        /// </summary>
        private Dictionary<OpticalLedsHwIndexPositions, float> _ledsAxisPositions = new Dictionary<OpticalLedsHwIndexPositions, float>();
        /// <summary>
        /// Dictionnary containing the features of each Led
        /// </summary>
        private Dictionary<FlashLedsID, LedFeatures> _ledsIdFeatures = new Dictionary<FlashLedsID, LedFeatures>();
        /// <summary>
        /// Timeout for flash - Calculated depending on the flash time
        /// </summary>
        private int _flashPulseTimeOut;
        /// <summary>
        /// Minimum timeout value for flash
        /// </summary>
        private const int _flashPulseTimeOutMin = 2000;
        /// <summary>
        /// Tolerance (%) used for current comparison
        /// </summary>
        private int _averageCurrentTolerance;
        /// <summary>
        /// Tolerance (ms) used for flash time comparison
        /// </summary>
        private int _flashTimeTolerance;

        /// <summary>
        /// Read from Optical.LedsBlock.BacklashCompensation on each load and only exposed through
        /// BacklashCompensation; no move in this class applies it.
        /// </summary>
        private float _backlashCompensation;

        /// <summary>
        /// Common parameters for Auto adjust Leds
        /// </summary>
        private AutoAdjustLedsPositionsCommonParameters _autoAdjustLedsPositionsCommonParams;
        /// <summary>
        /// Common parameters for Auto adjust Leds currents
        /// </summary>
        private AutoAdjustLedsCurrentsCommonParameters _autoAdjustLedsCurrentsCommonParams;
        /// <summary>
        /// TaskCancellation token for Leds temperature monitoring
        /// </summary>
        private CancellationTokenSource _monitoringLedsToken;
        /// <summary>
        /// Led temperature monitoring task instance
        /// </summary>
        private Task _monitoringLedsTask;
        /// <summary>
        /// Period (ms) of Led temperature monitoring loop
        /// </summary>
        private int _monitoringPeriod;
        /// <summary>
        /// Low limit for leds temperature
        /// </summary>
        private int _lowLedTemperatureLimit;
        /// <summary>
        /// High limit for leds temperature
        /// </summary>
        private int _highLedTemperatureLimit;
        /// <summary>
        /// Temperature set point for leds regulation
        /// </summary>
        private float _tempSetPoint;

        /// <summary>
        /// White-LED camera settings read from Optical.WhiteLed on each load; the exposure is kept
        /// as an int and widened to double by GetWhiteLedExposureParameter.
        /// </summary>
        private int _whiteLedGain;
        private int _whiteLedExposure;

        #endregion
        #region public properties


        /// <summary>
        /// Gets or sets the parent module
        /// </summary>
        public IModuleBase Module { get => _module; set => _module = (IOpticalModule)value; }

        /// <summary>
        /// Read-only: the driver is obtained once from the factory in the constructor and
        /// configured by SetLedsAxisConfig during LoadParameters.
        /// </summary>
        public IAxisDriver LedsAxisDriver { get => _ledsAxisDriver; }

        /// <summary>
        /// Never created here, so it must be assigned before any board command runs (regulation,
        /// temperature read, flash, trigger, white LED, current readback); those methods
        /// dereference it directly.
        /// </summary>
        public IBoardDriver LedsBoardDriver { get => _ledsBoardDriver; set => _ledsBoardDriver = value; }
        /// <summary>
        /// Gets or sets the AxisDriverFactory instance 
        /// </summary>
        public IAxisDriverFactory AxisDriverFactory { get; set; }

        /// <summary>
        /// Last led used for the move
        /// </summary>
        public OpticalLedsHwIndexPositions LastMoveHwLedPos { get; set; }
        /// <summary>
        /// Gets or sets the warmup status
        /// </summary>
        public bool WarmupDone { get => _warmupDone; set => _warmupDone = value; }

        /// <summary>
        /// Action called at the end of the Warmup
        /// </summary>
        public event Action WarmupEnded;
        /// <summary>
        /// Dictionnary containing the features of each Led
        /// </summary>
        public Dictionary<FlashLedsID, LedFeatures> LedsFeatures { get => _ledsIdFeatures; }

        public float BacklashCompensation => _backlashCompensation;

        /// <summary>
        /// Common parameters for Auto adjust Leds position
        /// </summary>
        public AutoAdjustLedsPositionsCommonParameters AutoAdjustLedsPositionsCommonParams { get => _autoAdjustLedsPositionsCommonParams; }
        
        /// <summary>
        /// Common parameters for Auto adjust Leds Currents
        /// </summary>
        public AutoAdjustLedsCurrentsCommonParameters AutoAdjustLedsCurrentsCommonParams { get => _autoAdjustLedsCurrentsCommonParams; }

        /// <summary>
        /// Gets or sets the Led Temperature status
        /// </summary>
        public bool IsLedTemperatureOutOfRange { get; set; }

        /// <summary>
        /// Action called when the Led temperature status changes
        /// </summary>
        public event Action<ErrorCodes?> LedTemperatureStatusChanged;

        /// <summary>
        /// Event triggered on managed exception
        /// </summary>
        public event Action<IManagedException> ManagedExceptionOccured;

        /// <summary>
        /// Event triggered when white led switch off
        /// </summary>
        public event Action WhiteLedSwitchOff;

        /// <summary>
        /// Defaults to a delegate returning false, so the parent counts as not simulated until the
        /// owner replaces it; nothing in this class calls it.
        /// </summary>
        public Func<bool> IsParentModuleSimulated { get; set; } = new Func<bool>(() => { return false; });
        #endregion

        /// <summary>
        /// Constructor of class Led block
        /// </summary>
        /// <param name="axisDriverFactory"></param>
        /// <param name="parametersManager"></param>
        /// <param name="roboticCmdManager"></param>
        public LedsBlock(IAxisDriverFactory axisDriverFactory, IParametersManager parametersManager, IRoboticCmdManager roboticCmdManager,IPowerMeter powerMeter)
        {
            this.AxisDriverFactory = axisDriverFactory;
            this._parametersManager = parametersManager;
            this._cmdManager = roboticCmdManager;
            this._powerMeter = powerMeter;

            // Seeds one entry per flash LED with a placeholder HwLedUnknown index and zeroed
            // values; LoadLedsBlockParameters later updates these same objects in place rather
            // than replacing them, so references handed out through LedsFeatures stay current.
            _ledsIdFeatures.Add(FlashLedsID.Led1_Blue, new LedFeatures { HwIdxPos = OpticalLedsHwIndexPositions.HwLedUnknown, ColorDescription = "Blue", Current = 0, MaxCurrent = 0, VoltageConvPts = 0, Gain = 0, Voltage = 0, ZOffset = 0 });
            _ledsIdFeatures.Add(FlashLedsID.Led2_Teal, new LedFeatures { HwIdxPos = OpticalLedsHwIndexPositions.HwLedUnknown, ColorDescription = "Teal", Current = 0, MaxCurrent = 0, VoltageConvPts = 0, Gain = 0, Voltage = 0, ZOffset = 0 });
            _ledsIdFeatures.Add(FlashLedsID.Led3_Green, new LedFeatures { HwIdxPos = OpticalLedsHwIndexPositions.HwLedUnknown, ColorDescription = "Green", Current = 0, MaxCurrent = 0, VoltageConvPts = 0, Gain = 0, Voltage = 0, ZOffset = 0 });
            _ledsIdFeatures.Add(FlashLedsID.Led4_Yellow, new LedFeatures { HwIdxPos = OpticalLedsHwIndexPositions.HwLedUnknown, ColorDescription = "Yellow", Current = 0, MaxCurrent = 0, VoltageConvPts = 0, Gain = 0, Voltage = 0, ZOffset = 0 });
            _ledsIdFeatures.Add(FlashLedsID.Led5_Red, new LedFeatures { HwIdxPos = OpticalLedsHwIndexPositions.HwLedUnknown, ColorDescription = "Red", Current = 0, MaxCurrent = 0, VoltageConvPts = 0, Gain = 0, Voltage = 0, ZOffset = 0 });
            _ledsIdFeatures.Add(FlashLedsID.Led6_DeepRed, new LedFeatures { HwIdxPos = OpticalLedsHwIndexPositions.HwLedUnknown, ColorDescription = "Deep Red", Current = 0, MaxCurrent = 0, VoltageConvPts = 0, Gain = 0, Voltage = 0, ZOffset = 0 });
            _ledsIdFeatures.Add(FlashLedsID.Led7_Purple, new LedFeatures { HwIdxPos = OpticalLedsHwIndexPositions.HwLedUnknown, ColorDescription = "Purple", Current = 0, MaxCurrent = 0, VoltageConvPts = 0, Gain = 0, Voltage = 0, ZOffset = 0 });

            // Fetched through the AxisDriverFactory property assigned above, so a null factory
            // fails here; only the axis driver is created, the board driver comes later through
            // LedsBoardDriver.
            this._ledsAxisDriver = AxisDriverFactory.AxisDriver(RoboticAxisID.OpticalAxisLeds);
            // Starts at the enum value 0, not HwLedUnknown; homing in InitializeLedAxis switches
            // it to HwLedUnknown.
            LastMoveHwLedPos = 0;

            _monitoringLedsTask = null;

            // Starts the warm-up clock at construction; InitializeLedTemperature and the
            // monitoring loop restart it, so only the time since the latest restart is ever
            // compared.
            swWarmup.Start();
        }
        /// <summary>
        /// Loads block features from paramters
        /// </summary>
        public void LoadParameters()
        {
            // Axis units are configured before the axis loads its own parameters, and both before
            // the block's tables are filled; any missing parameter ends the call with a
            // ManagedException.
            SetLedsAxisConfig();
            LoadLedsBlockParameters();
        }

        /// <summary>
        /// Rebuilds every cached setting from the parameter store; it runs from LoadParameters and
        /// again after each saved adjustment. Each group is read in its own try block and a failure
        /// is rethrown as ErrorLoadingParameter, so groups read earlier in the call stay updated;
        /// the position table and both common-parameter objects are replaced at the start and may
        /// be left partly filled.
        /// </summary>
        public void LoadLedsBlockParameters()
        {
            string ParameterPath;
            string SubPath = string.Empty;

          string StartOtherBranch = "Optical.LedsAdjustment";
          string AutoAdjustLedsPositionsPath = StartOtherBranch + ".AutoAdjustLedsPositions";
          string AutoAdjustLedsCurrentsPath = StartOtherBranch + ".AutoAdjustLedsCurrents";
          string SetpointPath = string.Empty;
          float zFineCorrectionOffset = 0;
            

            // Parsed outside any try block, so an unknown type name surfaces as the
            // ArgumentException from Enum.Parse rather than as ErrorLoadingParameter.
            _instrumentType = (InstrumentType)Enum.Parse(typeof(InstrumentType), _parametersManager.GetParameter("Instrument.InstrumentType").GetValue().GetString());

            /// Load Led Axis positions
            _ledsAxisPositions = new Dictionary<OpticalLedsHwIndexPositions, float>();
            // Fresh objects on every call, so a caller holding the previous AutoAdjust parameter
            // instance keeps the old values after a reload.
            _autoAdjustLedsPositionsCommonParams = new AutoAdjustLedsPositionsCommonParameters();
            _autoAdjustLedsCurrentsCommonParams = new AutoAdjustLedsCurrentsCommonParameters();

            foreach (OpticalLedsHwIndexPositions Led in Enum.GetValues(typeof(OpticalLedsHwIndexPositions)))
            {
                // Every enum value except HwLedUnknown needs an Optical.LedsPositions.<name>
                // parameter and the first missing one aborts the load; HwLedUnknown never gets a
                // position, so moving an LED whose index is still unknown fails the dictionary
                // lookup.
                if (Led != OpticalLedsHwIndexPositions.HwLedUnknown)
                {
                    ParameterPath = $"Optical.LedsPositions.{Led}";
                    try
                    {
                        float Position = _parametersManager.GetParameter(ParameterPath).GetValue().GetSingle();
                        _ledsAxisPositions.Add(Led, Position);
                    }
                    catch
                    (Exception e)
                    {
                        Trace.TraceError($"Error during reading parameter '{ParameterPath}': {e.Message}");
                        throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
                    }
                }
            }
            // Both limits are computed only to fill the voltage messages below; they evaluate to
            // 23916 and 2132, since Convert.ToUInt16 rounds 23915.8 and 2132.1.
            UInt16 maxLedVoltageMV = Convert.ToUInt16(0.837 / (9.49 - 0.3) * 256.0 * 1000 + 600);
            UInt16 minLedVoltageMV = Convert.ToUInt16(0.055 / (9.49 - 0.3) * 256.0 * 1000.0 + 600);

            ParameterPath = "Optical.LedsBlock.ZOffset.ZFineOffsetCorrection";
            try
            {
                // This correction is added to every LED's ZOffset below, e.g. a stored ZOffset of
                // 1.20 with a correction of 0.05 becomes 1.25.
                zFineCorrectionOffset = _parametersManager.GetParameter(ParameterPath).GetValue().GetSingle();
            }
            catch (Exception e)
            {
                Trace.TraceError($"Error during reading parameter '{ParameterPath}': {e.Message}");
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }

            // Walks every FlashLedsID except NA; each must have an entry seeded by the
            // constructor, otherwise the indexer throws inside the try below and the load aborts
            // with ErrorLoadingParameter.
            foreach (FlashLedsID Flash in Enum.GetValues<FlashLedsID>().Where(l => l != FlashLedsID.NA))
            {
                string paramPath = Flash.ToString();
                // Keeps the text after the first underscore, so Led1_Blue becomes Blue and the
                // prefix BlueLed, giving paths such as Optical.LedsBlock.Current.BlueLedCurrent; a
                // name without an underscore is kept whole because IndexOf returns -1.
                paramPath = paramPath.Remove(0, paramPath.IndexOf("_") + 1);
                string paramPathPrefix = paramPath + "Led";
                ParameterPath = "Optical.LedsBlock.";

                string ParameterPathForCurrent = ParameterPath + "Current." + paramPathPrefix + "Current";
                string ParameterPathForMaxCurrent = ParameterPath + "MaxCurrent." + paramPathPrefix + "MaxCurrent";
                string ParameterPathForVoltage = ParameterPath + "Voltage." + paramPathPrefix + "Voltage";
                string ParameterPathForGain = ParameterPath + "Gain." + paramPathPrefix + "Gain";
                string ParameterPathForFlashTime = ParameterPath + "Exposure." + paramPathPrefix + "Exposure";
                string ParameterPathForZOffset = ParameterPath + "ZOffset." + paramPathPrefix + "ZOffset";
                string parameterPathForHwPos = ParameterPath + "HwPos." + paramPathPrefix + "HwPos";

                try
                {
                    _ledsIdFeatures[Flash].Current = _parametersManager.GetParameter(ParameterPathForCurrent).GetValue().GetUInt16();
                    _ledsIdFeatures[Flash].MaxCurrent = _parametersManager.GetParameter(ParameterPathForMaxCurrent).GetValue().GetUInt16();
                    _ledsIdFeatures[Flash].Voltage = _parametersManager.GetParameter(ParameterPathForVoltage).GetValue().GetUInt16();
                    _ledsIdFeatures[Flash].Gain = _parametersManager.GetParameter(ParameterPathForGain).GetValue().GetUInt16();
                    _ledsIdFeatures[Flash].FlashTime = _parametersManager.GetParameter(ParameterPathForFlashTime).GetValue().GetSingle();
                    _ledsIdFeatures[Flash].ZOffset = _parametersManager.GetParameter(ParameterPathForZOffset).GetValue().GetSingle() + zFineCorrectionOffset;
                    // The board index arrives as an unsigned number and is cast to the enum
                    // without a range check; it is the key for axis positions and the value
                    // compared with the LED the board reports after a flash.
                    _ledsIdFeatures[Flash].HwIdxPos = (OpticalLedsHwIndexPositions)_parametersManager.GetParameter(parameterPathForHwPos).GetValue().GetUInt16();
                }
                catch (Exception e)
                {
                    Trace.TraceError($"Error during reading parameters '{ParameterPathForCurrent}' / '{ParameterPathForMaxCurrent}' / '{ParameterPathForVoltage}' / '{ParameterPathForGain}' / '{ParameterPathForFlashTime}' /'{ParameterPathForZOffset}' : {e.Message}");
                    throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
                }

                //Compute VoltageConvPts
                float voltageConvPts = 278130.0F / ((float)_ledsIdFeatures[Flash].Voltage - 600.0F) - 16.9037F; //Constants taken from maths computation
                voltageConvPts *= 2; // Multiply by two because of the prescaler (cf limitation of the DAC)

                // Traced through the formula above: a Voltage of 5000 mV gives (278130/4400 −
                // 16.9037)·2 ≈ 92.6, kept; 3000 mV gives about 198, above 127.4, so it is clamped
                // to 127 with a trace instead of failing. Roughly any Voltage from 600 to 4050 mV
                // is clamped this way, 600 itself dividing by zero into infinity; below 600 or
                // above about 17054 mV the result is negative and the load throws.
                if (voltageConvPts < 0)
                {
                    throw new ManagedException($"Incorrect Led Voltage setting - Led: {Flash}, Value set: {_ledsIdFeatures[Flash].Voltage} mV, Max value: {maxLedVoltageMV} mV");
                }
                else if (voltageConvPts > 127.4)
                {
                    voltageConvPts = (float)127;
                    Trace.TraceError($"Led Voltage setting too low - Led: {Flash}, Value set: {_ledsIdFeatures[Flash].Voltage} mV, Min value: {minLedVoltageMV} mV => Value forced to minimum voltage !");
                }
                // Convert.ToByte rounds to the nearest integer, so 92.6 is stored as 93; the clamp
                // above keeps the value within a byte.
                _ledsIdFeatures[Flash].VoltageConvPts = Convert.ToByte(voltageConvPts);

                try
                {
                    // Per-LED adjustment targets come from the LedsAdjustment branch: the
                    // WaveLengthsTPM wavelength, the current tolerance and the current setpoint,
                    // all keyed by the same colour prefix.
                    ParameterPath = StartOtherBranch + ".WaveLengthsTPM." + paramPathPrefix;
                    SubPath = AutoAdjustLedsCurrentsPath + ".Tolerances." + paramPathPrefix;
                    SetpointPath = AutoAdjustLedsCurrentsPath + ".Setpoint." + paramPathPrefix;
                    _ledsIdFeatures[Flash].LedAdjustmentParams.WavesLength = _parametersManager.GetParameter(ParameterPath).GetValue().GetDouble();
                    _ledsIdFeatures[Flash].LedAdjustmentParams.CurrentTolerance = _parametersManager.GetParameter(SubPath).GetValue().GetDouble();
                    _ledsIdFeatures[Flash].LedAdjustmentParams.CurrentSetupPoint = _parametersManager.GetParameter(SetpointPath).GetValue().GetDouble();

                }
                catch (Exception e)
                {
                    Trace.TraceError($"Error during reading LedsAdjustment parameters '{ParameterPath} / {SubPath} / {SetpointPath}' : {e.Message}");
                    throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
                }
            }

            try
            {
                // ParameterPath is reassigned before each read so the trace names the exact
                // parameter that failed.
                ParameterPath = $"{AutoAdjustLedsPositionsPath}.FlashTime";
                _autoAdjustLedsPositionsCommonParams.FlashTime = _parametersManager.GetParameter(ParameterPath).GetValue().GetInt32();
                ParameterPath = $"{AutoAdjustLedsPositionsPath}.Step";
                _autoAdjustLedsPositionsCommonParams.LedPositionAdjustementStep = (float)(_parametersManager.GetParameter(ParameterPath).GetValue().GetDouble());
                ParameterPath = $"{AutoAdjustLedsPositionsPath}.CoolingDelay";
                _autoAdjustLedsPositionsCommonParams.CoolingDelay = _parametersManager.GetParameter(ParameterPath).GetValue().GetInt32();
                ParameterPath = $"{AutoAdjustLedsPositionsPath}.ZRange";
                _autoAdjustLedsPositionsCommonParams.LedPositionAdjustmentWidth = _parametersManager.GetParameter(ParameterPath).GetValue().GetInt32();
                ParameterPath = $"{AutoAdjustLedsPositionsPath}.DelayBeforeReadTPM";
                _autoAdjustLedsPositionsCommonParams.DelayBeforeReadTPM = _parametersManager.GetParameter(ParameterPath).GetValue().GetInt32();
            }
            catch (Exception e)
            {
                Trace.TraceError($"Error during reading auto adjust leds position parameters '{ParameterPath}' : {e.Message}");
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }

            try
            {
                // Same pattern for the current-adjustment settings; the trace text is shared with
                // the position block, but ParameterPath still names the failing current parameter.
                ParameterPath = $"{AutoAdjustLedsCurrentsPath}.FlashTime";
                _autoAdjustLedsCurrentsCommonParams.FlashTime = _parametersManager.GetParameter(ParameterPath).GetValue().GetInt32();
                ParameterPath = $"{AutoAdjustLedsCurrentsPath}.CoolingDelay";
                _autoAdjustLedsCurrentsCommonParams.CoolingDelay = _parametersManager.GetParameter(ParameterPath).GetValue().GetInt32();
                ParameterPath = $"{AutoAdjustLedsCurrentsPath}.MaxIteration";
                _autoAdjustLedsCurrentsCommonParams.MaxIteration = _parametersManager.GetParameter(ParameterPath).GetValue().GetInt32();
                ParameterPath = $"{AutoAdjustLedsCurrentsPath}.DelayBeforeReadTPM";
                _autoAdjustLedsCurrentsCommonParams.DelayBeforeReadTPM = _parametersManager.GetParameter(ParameterPath).GetValue().GetInt32();
            }
            catch (Exception e)
            {
                Trace.TraceError($"Error during reading auto adjust leds position parameters '{ParameterPath}' : {e.Message}");
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }
            /// Load leds current control parameters
            try
            {
                // The current tolerance is a percentage; the flash-time tolerance is compared
                // against the board's sample count in CheckAndSaveCurrents.
                _averageCurrentTolerance = _parametersManager.GetParameter("Optical.LedsBlock.AverageCurrentTolerance").GetValue().GetInt32();
                _flashTimeTolerance = _parametersManager.GetParameter("Optical.LedsBlock.FlashTimeTolerance").GetValue().GetInt32();
                _backlashCompensation = _parametersManager.GetParameter("Optical.LedsBlock.BacklashCompensation").GetValue().GetSingle();
            }
            catch (Exception e)
            {
                Trace.TraceError($"Error during reading parameters used for controlling led current during capture : {e.Message}");
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }

            /// Load leds temperature control parameters
            try
            {
                _tempSetPoint = _parametersManager.GetParameter("Optical.LedsTemperature.DefaultSetPoint").GetValue().GetSingle();
                _monitoringPeriod = _parametersManager.GetParameter("Optical.LedsTemperature.MonitoringPeriod").GetValue().GetInt32();
                // Limits are the setpoint minus and plus integer tolerances, truncated to int: a
                // setpoint of 35.7 with tolerances 2 and 3 gives 33.7 and 38.7, stored as 33 and
                // 38.
                _lowLedTemperatureLimit = (int)(_tempSetPoint - _parametersManager.GetParameter("Optical.LedsTemperature.LowLimitToleranceSetPoint").GetValue().GetInt32());
                _highLedTemperatureLimit = (int)(_tempSetPoint + _parametersManager.GetParameter("Optical.LedsTemperature.HighLimitToleranceSetPoint").GetValue().GetInt32());
            }
            catch (Exception e)
            {
                Trace.TraceError($"Error during reading led temperature parameters : {e.Message}");
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }

            try
            {
                // Milliseconds the monitoring loop allows, on the warm-up clock, for the
                // temperature to enter the range before declaring it abnormal.
                _warmupTimeout = _parametersManager.GetParameter("Optical.LedsTemperature.WarmupTime").GetValue().GetInt32();
            }
            catch (Exception e)
            {
                Trace.TraceError($"Error during reading led warmup parameter: {e.Message}");
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }

            try
            {
                _whiteLedGain = _parametersManager.GetParameter("Optical.WhiteLed.Gain").GetValue().GetInt32();
                _whiteLedExposure= _parametersManager.GetParameter("Optical.WhiteLed.Exposure").GetValue().GetInt32();
            }
            catch (Exception e)
            {
                Trace.TraceError($"Error during reading led white parameter: {e.Message}");
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }
        }

        private void SetLedsAxisConfig()
        {
            // Unit, microstep and error-code settings are fixed in code rather than read from
            // parameters, and are all assigned before the axis loads its own parameters.
            this._ledsAxisDriver.UnitConversionMMValue = 254; //Ticks/mm
            this._ledsAxisDriver.UnitConversionFullStepValue = 10000; //Ticks/full step
            this._ledsAxisDriver.MicrostepsValue = 128;
            this._ledsAxisDriver.ErrorCodeBase = ErrorCodes.BaseErrorAxisLeds;

            this._ledsAxisDriver.LoadAxisParameters();
        }

    
        /// <summary>
        /// Cancels the token, waits up to the 2000 ms minimum for the stored task, disposes it and
        /// clears the reference so StartLedTemperatureMonitoring can create a new one. The stored
        /// task is the OnlyOnFaulted continuation, which ends canceled when the loop exits
        /// normally, so Wait can throw; the empty catch absorbs that and any Dispose error, and
        /// finally clears the field either way.
        /// </summary>
        public void StopLedTemperatureMonitoring()
        {
            try
            {
                if (_monitoringLedsToken != null)
                    _monitoringLedsToken.Cancel();

                _monitoringLedsTask?.Wait(_flashPulseTimeOutMin);
                _monitoringLedsTask?.Dispose();
            }
            catch
            {
            }
            finally
            {
                _monitoringLedsTask = null;
                Trace.TraceInformation("Pressure - StopLedTemperatureMonitoring");
            }
        }
        /// <summary>
        /// Starts only when no task is stored; a second call only traces a warning. A fresh token
        /// source is created for each run.
        /// </summary>
        public void StartLedTemperatureMonitoring()
        {
            if (_monitoringLedsTask == null)
            {
                Trace.TraceInformation("LedsBlock - StartLedTemperatureMonitoring");
                _monitoringLedsToken = new CancellationTokenSource();
                // The stored task is the continuation, not the loop itself. On a fault the
                // continuation traces it, forwards the base exception through NotifyException and
                // calls StopLedTemperatureMonitoring to clear the reference; a loop that ends by
                // cancellation skips it.
                _monitoringLedsTask = Task.Run(() => LedTemperatureMonitoring())
                    .ContinueWith((t) =>
                    {
                        Trace.TraceWarning($"{t.Exception?.Message}: LedsBlock monitoring stopped");
                        NotifyException(t.Exception?.GetBaseException());
                        StopLedTemperatureMonitoring();
                    }, TaskContinuationOptions.OnlyOnFaulted);
            }
            else
            {
                Trace.TraceWarning("Trying to start LedsBlock monitoring when module task is already started!");
            }
        }

        /// <summary>
        /// Task of led temperature monitoring
        /// </summary>
        private void LedTemperatureMonitoring()
        {
            // Each run begins a new warm-up: the flag is cleared and the clock restarted, whatever
            // state InitializeLedTemperature left behind.
            _warmupDone = false;
            swWarmup.Restart();

            CancellationToken monitoringToken = _monitoringLedsToken.Token;
            while (!monitoringToken.IsCancellationRequested)
            {
                (float ledsTemperature, bool ledsRegulationStatus) = GetLedsTemperatures();
                // Ending warm-up needs a temperature strictly inside the limits: with limits 33
                // and 38, 33.5 ends it but exactly 33.0 does not. Ending raises WarmupEnded and
                // restarts the clock for the steady-state delay below.
                if (!_warmupDone)
                {
                    if (ledsTemperature > _lowLedTemperatureLimit && ledsTemperature < _highLedTemperatureLimit)
                    {
                        _warmupDone = true;
                        WarmupEnded?.Invoke();
                        swWarmup.Restart();
                    }
                    else
                    {
                        // When the warm-up time runs out the temperature is flagged abnormal and
                        // warm-up is marked done anyway, without WarmupEnded; the clock is not
                        // restarted, so steady-state checks begin as soon as it reads past 30 s.
                        if (swWarmup.ElapsedMilliseconds > _warmupTimeout)
                        {
                            Trace.TraceError($"{nameof(LedTemperatureMonitoring)} - Timeout on warm-up => Led temperature out of range: {ledsTemperature}°C - Range: [{_lowLedTemperatureLimit} - {_highLedTemperatureLimit}]");
                            IsLedTemperatureOutOfRange = true;
                            LedTemperatureStatusChanged?.Invoke(ErrorCodes.AbnormalLedTemperature);
                            _warmupDone = true;
                        }
                    }
                }
                else
                {
                    // Steady-state checks wait 30 s after the last clock restart; after that, a
                    // reading below the low limit or above the high one (the limits themselves
                    // count as in range) raises the abnormal event on every pass. Nothing in this
                    // loop clears IsLedTemperatureOutOfRange.
                    if (swWarmup.ElapsedMilliseconds > (30 * 1000))
                    {
                        if ((ledsTemperature < _lowLedTemperatureLimit) || (ledsTemperature > _highLedTemperatureLimit))
                        {
                            Trace.TraceError($"{nameof(LedTemperatureMonitoring)} - Led temperature out of range: {ledsTemperature}°C - Range: [{_lowLedTemperatureLimit} - {_highLedTemperatureLimit}]");
                            IsLedTemperatureOutOfRange = true;
                            LedTemperatureStatusChanged?.Invoke(ErrorCodes.AbnormalLedTemperature);
                        }
                    }
                }

                // Thread.Sleep ignores the token, so cancellation is noticed only after the
                // current period ends.
                Thread.Sleep(_monitoringPeriod);
            }
        }

        /// <summary>
        /// Restarts warm-up tracking and switches board regulation on at the loaded setpoint;
        /// LoadParameters must have run for _tempSetPoint to hold a value, and LedsBoardDriver must
        /// be assigned.
        /// </summary>
        public void InitializeLedTemperature()
        {
            _warmupDone = false;
            swWarmup.Restart();
            SetLedsTemperatureRegulation(regulationActive: true);
        }

        /// <summary>
        /// Set leds temperature regulation on/off
        /// </summary>
        /// <param name="regulationActive"></param>
        public void SetLedsTemperatureRegulation(bool regulationActive)
        {
            // The setpoint is sent with every command, including when regulation is switched off.
            BData_A_WriteLedRegul cmd = new BData_A_WriteLedRegul();
            cmd.sRegulLedActivation = regulationActive;
            cmd.sTempRegulLed = _tempSetPoint;
            LedsBoardDriver.ExecuteBoardCommand(cmd);
        }

        /// <summary>
        /// Get leds temperatures
        /// </summary>
        /// <returns>Leds temperature (°C) and regulation status</returns>
        public (float, bool) GetLedsTemperatures()
        {
            BData_B_ReadLedRegul cmd = new BData_B_ReadLedRegul();
            LedsBoardDriver.ExecuteBoardCommand(cmd);
            return (cmd.rLedsTemp, cmd.rRegulLedActiv);
        }

        /// <summary>
        /// Gets the range for leds temperature
        /// </summary>
        /// <returns>Range (low temperature / hight temperature) for leds</returns>
        public (float, float) GetLedsTemperaturesRange()
        {
            // Returns the truncated integer limits computed at load time, widened to float.
            return (_lowLedTemperatureLimit, _highLedTemperatureLimit);
        }

        /// <summary>
        /// Gets the dictionnary of LEDs features
        /// </summary>
        /// <returns>Dictionnary of LEDs features</returns>
        public Dictionary<FlashLedsID, LedFeatures> GetLedsFeatures()
        {
            // Returns the live dictionary, not a copy: later reloads show through it, and a
            // caller's edits change what the block uses for flashes and moves.
            return _ledsIdFeatures;
        }

        /// <summary>
        /// Gets the position of leds axis
        /// </summary>
        public float GetCurrentPositionMm()
        {
            return LedsAxisDriver.GetPositionMm();
        }

        /// <summary>
        /// Synchronous function which moves Led on camera
        /// </summary>
        /// <param name="LedID">Led ID</param>
        /// <param name="Mode">The way the command is executed</param>
        /// <param name="throwException">Throw exception on error flag of command</param>
        /// <returns>Interface on robotic command</returns>
        public IRoboticCmd MoveLedOnCamera(FlashLedsID LedID, CallingMode Mode, bool throwException = false)
        {
            // This trace already indexes _ledsAxisPositions, so an LED whose index has no stored
            // position throws KeyNotFoundException before any motion, as happens before
            // LoadParameters has run.
            Trace.TraceInformation($"MoveLedOnCamera - Start", $"Led ID: {Enum.GetName(typeof(FlashLedsID), LedID)}, Led Hw Index: {_ledsIdFeatures[LedID].HwIdxPos}, " +
                $"Color: {_ledsIdFeatures[LedID].ColorDescription}, Axis position: {_ledsAxisPositions[_ledsIdFeatures[LedID].HwIdxPos]} mm, CallingMode: {Mode}, ThrowException: {throwException}");
            IRoboticCmd cmdAct;
            int _ticksStart = Environment.TickCount;

            // The slow acceleration, deceleration and speed set is selected before every LED move.
            _ledsAxisDriver.SetAccDecSpeedMPS(MovementSet.Slow);

            cmdAct = LedsAxisDriver.AbsoluteMoveMm(_ledsAxisPositions[_ledsIdFeatures[LedID].HwIdxPos], Mode, throwException);
            // Recorded as soon as AbsoluteMoveMm returns, whatever the calling mode.
            LastMoveHwLedPos = _ledsIdFeatures[LedID].HwIdxPos;

            if (EnvironmentManager.DebugModeUsed())
            {
                // The reported duration spans from before the speed setting to after the move call
                // returns, measured with Environment.TickCount.
                Trace.TraceInformation("ETA.Robotic.MoveLedOnCamera",
                           "RealDuration(s)=" + ((Environment.TickCount - _ticksStart) / 1000f).ToString("0.000", CultureInfo.InvariantCulture),
                           "",
                           "Led ID: " + Enum.GetName(typeof(FlashLedsID), LedID),
                           $"Axis position: {_ledsAxisPositions[_ledsIdFeatures[LedID].HwIdxPos]} mm");
            }
            return cmdAct;
        }

        /// <summary>
        /// Synchronous function which moves Led on given position
        /// </summary>
        /// <param name="LedID">Led ID</param>
        /// <param name="AxisPosition">Axis position</param>
        /// <param name="Mode">The way the command is executed</param>
        /// <param name="throwException">Throw exception on error flag of command</param>
        /// <returns>Interface on robotic command</returns>
        public IRoboticCmd MoveLedOnPosition(FlashLedsID LedID, float AxisPosition, CallingMode Mode, bool throwException = false)
        {
            Trace.TraceInformation($"MoveLedOnPosition - Start", $"Led ID: {Enum.GetName(typeof(FlashLedsID), LedID)}, Led Hw Index: {_ledsIdFeatures[LedID].HwIdxPos}, " +
                $"Color: {_ledsIdFeatures[LedID].ColorDescription}, Axis position: {AxisPosition} mm, CallingMode: {Mode}, ThrowException: {throwException}");

            _ledsAxisDriver.SetAccDecSpeedMPS(MovementSet.Slow);

            // Moves to a caller-given position yet records the LED's index in LastMoveHwLedPos,
            // even when that position differs from the LED's stored one.
            IRoboticCmd cmdAct = LedsAxisDriver.AbsoluteMoveMm(AxisPosition, Mode, throwException);
            
            LastMoveHwLedPos = _ledsIdFeatures[LedID].HwIdxPos;

            Trace.TraceInformation("MoveLedOnPosition - End");

            return cmdAct;
        }

        /// <summary>
        /// Synchronous function which initialize leds axis
        /// </summary>
        public void InitializeLedAxis()
        {
            // Homing blocks until done; afterwards no LED is known to be in place, hence
            // HwLedUnknown.
            LedsAxisDriver.HomeSearch(CallingMode.Blocking);
            LastMoveHwLedPos = OpticalLedsHwIndexPositions.HwLedUnknown;
        }

        /// <summary>
        /// Trig Camera for flash
        /// </summary>
        /// <param name="flashTime"></param>
        /// <param name="currentLed"></param>
        /// <param name="LedID"></param>
        private void TrigCameraWithFlash(double flashTime, int currentLed, FlashLedsID LedID)
        {
            // Builds one flash command from the LED's board index, the requested current and
            // duration, and the voltage points computed at load. Convert.ToUInt16 rounds the
            // double duration (99.6 ms becomes 100) and throws OverflowException for values
            // outside 0 to 65535, as it does for the current.
            BData_O_WriteFlashLed cmdToFlash = new BData_O_WriteFlashLed();

            cmdToFlash.sFlashLedHwIndex = Convert.ToUInt16(_ledsIdFeatures[LedID].HwIdxPos);
            cmdToFlash.sCurrent_mA = Convert.ToUInt16(currentLed);
            cmdToFlash.sPulseDuration_ms = Convert.ToUInt16(flashTime);

            cmdToFlash.sVoltage_ConvPts = Convert.ToByte(LedsFeatures[LedID].VoltageConvPts);
            
            LedsBoardDriver.ExecuteBoardCommand(cmdToFlash);
        }

        /// <summary>
        /// Trig camera without flash
        /// </summary>
        private void TrigCameraWithoutFlash()
        {
            // The trigger command carries no settings; only its execution matters.
            BData_a_WriteTrigCamera cmdTrig = new BData_a_WriteTrigCamera();

            LedsBoardDriver.ExecuteBoardCommand(cmdTrig);
        }

        /// <summary>
        /// Trig camera with or without flash
        /// </summary>
        /// <param name="flashTime"></param>
        /// <param name="currentLed"></param>
        /// <param name="LedID"></param>
        public void TrigSignalForCamera(double flashTime, int currentLed, FlashLedsID? LedID = null)
        {
            // Without an LED only the camera is triggered and the wait limit is the 2000 ms
            // minimum; with one, the flash time truncated to int is added, so a 150.7 ms flash
            // allows 2150 ms in WaitFlashPulseTerminated.
            if (LedID == null)
            {
                TrigCameraWithoutFlash();
                _flashPulseTimeOut = _flashPulseTimeOutMin;
            }
            else
            {
                TrigCameraWithFlash(flashTime, currentLed, LedID.Value);
                _flashPulseTimeOut = ((int)flashTime) + _flashPulseTimeOutMin;
            }
        }

        /// <summary>
        /// Gets Led Current information
        /// </summary>
        /// <returns>Led information</returns>
        private (int averageCurrentMeasured, int numberOfSamplesMeasured, int ledIdUsed) GetLedCurrentInformation()
        {
            // Returns the board's average current, sample count and LED index for the last pulse,
            // in that order.
            BData_l_ReadLedPulse cmd = new BData_l_ReadLedPulse();
            LedsBoardDriver.ExecuteBoardCommand(cmd);
            int averageCurrentMeasured = cmd.rAverageCurrent_mA;
            int numberOfSamplesMeasured = cmd.rSampleCount;
            int ledIdUsed = cmd.rHwLedIdUsed;
            return (averageCurrentMeasured, numberOfSamplesMeasured, ledIdUsed);
        }

        /// <summary>
        /// Check current RMS and save current in file in case of error
        /// </summary>
        /// <param name="flashTime"></param>
        /// <param name="currentLed"></param>
        /// <param name="selectedLed"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public bool CheckAndSaveCurrents(double flashTime, int currentLed, FlashLedsID? selectedLed, DateTime dateTime)
        {
            int averageCurrentMeasured = 0;
            int numberOfSamplesMeasured = 0;
            int ledIdUsed;
            string stringReason = string.Empty;
            bool error = false;

            (averageCurrentMeasured, numberOfSamplesMeasured, ledIdUsed) = GetLedCurrentInformation();

            // Relative current check: with a 10 % tolerance and 500 mA expected, 540 mA (8 %)
            // passes and 560 mA (12 %) fails. An expected current of 0 divides by zero in float,
            // giving infinity for any nonzero reading, which fails, and NaN for a zero reading,
            // which passes.
            if ((float)Math.Abs(averageCurrentMeasured - currentLed) / (float)currentLed > ((float)_averageCurrentTolerance / 100)) // set current into the file
            {
                stringReason += "Abnormal current detected ";
                error = true;
            }
            // The sample count is compared directly with the requested flash time, so the
            // tolerance is in the same units: flashTime 100, 103 samples and tolerance 5 passes.
            if (Math.Abs(numberOfSamplesMeasured - flashTime) > _flashTimeTolerance) // set current into the file
            {
                stringReason += "Abnormal flash time detected ";
                error = true;
            }
            // The LED identity is checked only when an LED was requested; the code treats 0 as no
            // LED and a negative value as several, and otherwise requires the LED's configured
            // HwIdxPos.
            if (selectedLed != null)
            {
                if (ledIdUsed == 0)
                {
                    stringReason += "No led used ";
                    error = true;
                }
                else if (ledIdUsed < 0)
                {
                    stringReason += "Multiple leds used ";
                    error = true;
                }
                else if (ledIdUsed != (int)_ledsIdFeatures[selectedLed.Value].HwIdxPos)
                {
                    stringReason += "Abnormal led used ";
                    error = true;
                }
            }

            // Samples are downloaded and written to file on any failure, and on every call in
            // debug mode; reasons accumulate so one trace lists every failed check.
            if (error || EnvironmentManager.DebugModeUsed())
            {
                SaveLedCurrents(GetCurrents(), flashTime, currentLed, selectedLed, dateTime, averageCurrentMeasured, numberOfSamplesMeasured, ledIdUsed, error);
            }

            Trace.TraceInformation($"{nameof(CheckAndSaveCurrents)} - Current -> Measured: {averageCurrentMeasured} / Expected: {currentLed}, " +
                $"Flash Time -> Measured: {numberOfSamplesMeasured} / Expected: {flashTime}, " +
                $"Led ID ->  Used: {ledIdUsed} / Expected: {selectedLed}",
                stringReason);

            return error;
        }

        /// <summary>
        /// Retrieves a part of datas read on leds board
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private (List<UInt16>, int) GetLedCurrents(byte position)
        {
            // A null data block becomes a single zero value with a count of 0, so GetCurrents ends
            // up returning an empty list.
            BData_o_ReadLedCurrent cmd = new BData_o_ReadLedCurrent();
            cmd.sPosition = position;
            LedsBoardDriver.ExecuteBoardCommand(cmd);
            if (cmd.rData == null)
                return (new List<ushort> { 0 }, 0);
            return (cmd.rData.ToList(), (int)cmd.rNbMes);
        }

        /// <summary>
        /// Get All led datas read on leds board
        /// </summary>
        private List<UInt16> GetCurrents()
        {
            // Reads the board's sample buffer in pages of 100 values chosen by position. With 250
            // samples, page 0 is taken whole, floor(250/100) = 2 so the loop reads page 1, then
            // 250 % 100 = 50 values come from page 2, 250 in total; with 200 the remainder is 0
            // and no third read happens.
            int limit = 100;
            List<UInt16> dataList = new List<UInt16>();
            var cmdTuple = GetLedCurrents(0);
            if (cmdTuple.Item2 <= limit)
            {
                dataList.AddRange(cmdTuple.Item1.GetRange(0, cmdTuple.Item2));
                return dataList;
            }
            dataList.AddRange(cmdTuple.Item1);

            int nbLoop = (int)Math.Floor((double)cmdTuple.Item2 / (double)limit);
            for (byte i = 1; i < nbLoop; i++)
            {
                cmdTuple = GetLedCurrents(i);
                dataList.AddRange(cmdTuple.Item1);
            }
            // The remainder uses the count reported by the latest page read, and only the first
            // rest values of the final page are kept.
            int rest = cmdTuple.Item2 % limit;
            if (rest != 0)
            {
                cmdTuple = GetLedCurrents((byte)nbLoop);
                dataList.AddRange(cmdTuple.Item1.GetRange(0, rest));
            }
            return dataList;
        }

        /// <summary>
        /// Save current datas in file
        /// </summary>
        private void SaveLedCurrents(List<UInt16> currentData, double flashTime, int currentLed, FlashLedsID? selectedLed, DateTime dateTime, int averageCurrentMeasured, int numberOfSamplesMeasured, int ledIdUsed, bool error)
        {
            // Files go to the curves folder, created when missing; the name is Current_, then
            // Error_ on failure, the time as HHmmss.fff and the expected LED index name or None,
            // then .csv.
            string folderPath = EnvironmentManager.QX700InstrumentControllerCurvesFolderCreateIfNotExist().FullName;
            string nameLedID = selectedLed != null ? _ledsIdFeatures[selectedLed.Value].HwIdxPos.ToString() : "None";
            List<string> data = new List<string>();
            // Two semicolon-separated header lines (expected, then measured), a blank line, then
            // one sample per line.
            data.Add($"Expected LedNumber: {nameLedID};Expected Current (mA): {currentLed};Expected Exposure (ms):{flashTime}");
            data.Add($"Used LedNumber: {ledIdUsed};Measured Average Current (mA): {averageCurrentMeasured};Measured Exposure (ms):{numberOfSamplesMeasured}");
            data.Add("");
            foreach (UInt16 num in currentData)
                data.Add($"{num}");
            string errorPrefix = error ? "Error_" : string.Empty;
            string fileName = $"Current_{errorPrefix}{dateTime.ToString("HHmmss.fff")}_{nameLedID}.csv";
            File.WriteAllLines(Path.Combine(folderPath, fileName), data);
        }

        public bool IsFlashPulseTerminated()
        {
            // A pulse counts as ended once the board no longer reports a flash running; a plain
            // camera trigger is polled the same way.
            BData_q_ReadFlashState cmd = new BData_q_ReadFlashState();
            LedsBoardDriver.ExecuteBoardCommand(cmd);
            return !cmd.rFlashRunning;
        }

        public void WaitFlashPulseTerminated()
        {
            Trace.TraceInformation($"WaitFlashPulseTerminated - Start");
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Taking the max keeps the limit at 2000 ms or more even before any trigger has set
            // _flashPulseTimeOut, which starts at 0. Polling every 100 ms means the exception can
            // come up to one poll plus a board round trip after the limit.
            int timeOut = Math.Max(_flashPulseTimeOut, _flashPulseTimeOutMin);
            while (!IsFlashPulseTerminated())
            {
                if (sw.ElapsedMilliseconds > timeOut)
                {
                    throw new ManagedException(ErrorCodes.TimeOutFlashTermination, "TimeOut Flash Termination");
                }
                Thread.Sleep(100);
            }
            Trace.TraceInformation($"{nameof(WaitFlashPulseTerminated)} - End in {sw.ElapsedMilliseconds}");
        }

        /// <summary>
        /// Set white led on/off
        /// </summary>
        /// <param name="ON"></param>
        public void SetWhiteLed(bool ON)
        {
            BData_b_WriteWhiteLed cmd = new BData_b_WriteWhiteLed();
            // The event fires only when switching off and only after the board command returns; if
            // that command throws, listeners are not told.
            cmd.sLedState = ON ? (byte)1 : (byte)0;
            LedsBoardDriver.ExecuteBoardCommand(cmd);

            if (!ON)
                WhiteLedSwitchOff?.Invoke();
        }

        /// <summary>
        /// Gets the position parameter of a led
        /// </summary>
        /// <param name="LedID"></param>
        public float GetLedPositionParameter(FlashLedsID LedID)
        {
            // TryGetValue yields 0 when the LED's index has no stored position, such as before
            // loading, instead of throwing; the LED itself must still be in the feature table.
            _ledsAxisPositions.TryGetValue(_ledsIdFeatures[LedID].HwIdxPos, out float position);
            return position;
        }

        /// <summary>
        /// Gets the gain parameter of a led
        /// </summary>
        /// <param name="LedID"></param>
        public int GetLedGainParameter(FlashLedsID LedID)
        {
            return _ledsIdFeatures[LedID].Gain;
        }

        public double GetLedFlashTimeParameter(FlashLedsID LedID)
        {
            // FlashTime holds the LED's Exposure parameter as loaded.
            return _ledsIdFeatures[LedID].FlashTime;
        }

        /// <summary>
        /// Gets the gain parameter of white led
        /// </summary>
        public int GetWhiteLedGainParameter()
        {
            return _whiteLedGain;
        }

        /// <summary>
        /// Gets the exposure parameter of white led
        /// </summary>
        public double GetWhiteLedExposureParameter()
        {
            return _whiteLedExposure;
        }

        public void SaveCurrentLedPositionInParameters(FlashLedsID LedID)
        {
            // Stores wherever the axis is now as the LED's position, through the same write,
            // update and reload sequence as OverrideLedPositionParameterValue.
            float currentPositionMm = GetCurrentPositionMm();

            OverrideLedPositionParameterValue(currentPositionMm,LedID);            
        }

        private void UpdateTPM_SerialIfConnected()
        {
            StringBuilder response = new StringBuilder();
            // Only when the power meter returns a serial number is it written to TPM_SerialNumber
            // and marked adjusted; otherwise the stored value stays as it is.
            if (_powerMeter.GetSerialNumber(response))
            {
                Parameter param = (Parameter)_parametersManager.GetParameter("Optical.LedsAdjustment.TPM_SerialNumber");
                param.Value = response.ToString();
                param.IsAdjusted = true;
                _parametersManager.SetParameter(param);
            }
        }

        public void SaveLEDCurrentInParameters(FlashLedsID LedID, int current)
        {
            string str = LedID.ToString();

            // Name derived as in LoadLedsBlockParameters, e.g. Led3_Green gives
            // Optical.LedsBlock.Current.GreenLedCurrent; the cast throws InvalidCastException if
            // the manager returns another implementation than Parameter.
            Parameter param = (Parameter)_parametersManager.GetParameter("Optical.LedsBlock.Current."+str.Remove(0, str.IndexOf("_") + 1) + "LedCurrent");
            param.Value = current;
            param.IsAdjusted = true;
            _parametersManager.SetParameter(param);
            // After writing, the serial is refreshed, Update is called on the manager and all
            // block settings are reloaded so the cached features carry the new current; the reload
            // can throw, including on the voltage check.
            UpdateTPM_SerialIfConnected();
            _parametersManager.Update();
            LoadLedsBlockParameters();
        }

        public void OverrideLedPositionParameterValue(float position, FlashLedsID LedID)
        {
            OpticalLedsHwIndexPositions HwID = _ledsIdFeatures[LedID].HwIdxPos;
            Parameter param = (Parameter)_parametersManager.GetParameter($"Optical.LedsPositions.{HwID}");
            // Rounded to three decimals, so 12.34567 becomes 12.346; the key is the LED's current
            // board index, so LEDs sharing an index share one position.
            param.Value = Math.Round(position, 3);
            param.IsAdjusted = true;
            _parametersManager.SetParameter(param);

            UpdateTPM_SerialIfConnected();
            // The new position reaches _ledsAxisPositions only through this reload.
            _parametersManager.Update();
            LoadLedsBlockParameters();
        }


        /// <summary>
        /// Notify an exception occured
        /// </summary>
        /// <param name="exception"></param>
        private void NotifyException(Exception exception)
        {
            // Only a managed exception, or one wrapped exactly one level deep, is forwarded;
            // anything else, and null, is dropped without notice.
            if (exception == null)
                return;

            if (exception is IManagedException mgException)
            {
                ManagedExceptionOccured?.Invoke(mgException);
            }
            else if (exception.InnerException is IManagedException inMgException)
            {
                ManagedExceptionOccured?.Invoke(inMgException);
            }
        }

        public bool LedsBlock_Simulation()
        {
            throw new NotImplementedException($"{nameof(LedsBlock_Simulation)} : function should only be used for simulation setting");
        }
    }
}
