using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CommonData.Managers;
using CommonData.Managers.XMLParser;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using Parameters.Interface;
using Parameters.Manager;
using Robotic.BoardCommunication;
using Robotic.BoardCommunication.Data;
using Robotic.InputOutputSensors;
using Robotic.RoboticCommand;
using Parameter = Parameters.Manager.Parameter;

namespace Robotic.Pressure
{

    /// <summary>
    /// This class manages the tank of the battery.
    /// There is an vacuum pump included in this tank. The pump has two governing thresholds.
    /// </summary>
    public class Pressure : ModuleBase, IPressure
    {
        #region Private Fields
        private IBoardDriver _pressureBoardDriver;
        private IPressureCheck _pressureCheck;
        private ushort _minPressureTank;
        private ushort _maxPressureTank;
        private ushort _defaultPressureTank;
        private ushort _hysteresisTank;
        private ushort _pressureTankMinValueToOperate;
        private int _pressureTankInitTimeout;
        private ushort _maxPressureThermocycler;
        private ushort _hysteresisThermocycler;
        private ushort _defaultPressureThermocycler;
        private float _defaultSlopeThermocycler;
        private int _lidLockTimeoutAfterSendCde;
        private byte _pumpPWM;
        private ushort _pumpOperationTimeout;
        private int _pressureTimeoutRegulation;
        private ushort _pressureDragOvershoot;

        private float _internalTemperatureWarning;
        private float _internalTemperatureMax;
        private byte _param_GeneralFanPWMHighSpeed;
        private byte _param_GeneralFanPWMLowSpeed;
        private float _param_GeneralTempThresholdHigh;
        private float _param_GeneralTempThresholdLow;

        private IBData_0A_ReadRegulThermo[] _BDataCurrentRegulThermo;
        private IBData_12_ReadCalibration[] _BDataThermoCalibrations;

        private CancellationTokenSource _monitoringPressureToken;
        private Task _monitoringPressureTask;
        private readonly IInputOutputSensors _inputOutputSensors;
        private CancellationTokenSource _monitoringInternalTemperatureToken;
        private Task _monitoringInternalTemperatureTask;
        private int _pressuresInformationLastUpdateTime;
        #endregion

        #region Properties

        /// <summary>
        /// Management of the communication with the board
        /// </summary>
        public IBoardDriver PressureBoardDriver { get => _pressureBoardDriver; set => _pressureBoardDriver = value; }

        /// <summary>
        /// Check the state of the pressure module
        /// </summary>
        public IPressureCheck PressureCheck { get => _pressureCheck; set => _pressureCheck = value; }

        public bool IsBoardConnected { get; set; }
        public PressureCycle Pressurecycle { get; set; }
        IBData_10_ReadPressures _BDataCurrentPressures { get; set; }

        public event Action<IManagedException> ManagedExceptionOccured;

        #region Pressure Setup

        /// <summary>
        /// Minimum allowed pressure in the tank
        /// </summary>
        public ushort MinPressureTank => _minPressureTank;

        /// <summary>
        /// Maximum allowed pressure in the tank
        /// </summary>
        public ushort MaxPressureTank => _maxPressureTank;

        /// <summary>
        /// Default location tank pressure
        /// </summary>
        public ushort DefaultPressureTank => _defaultPressureTank;

        /// <summary>
        /// Maximum allowed pressure in each thermocycler
        /// </summary>
        public ushort MaxPressureThermocycler => _maxPressureThermocycler;

        /// <summary>
        /// Default pressure applied to the thermocyclers
        /// </summary>
        public ushort DefaultPressureThermocycler => _defaultPressureThermocycler;

        /// <summary>
        /// Default pressure slope for thermocyclers
        /// </summary>
        public float DefaultSlopeThermocycler => _defaultSlopeThermocycler;
        #endregion

        /// <summary>
        /// Time before Lid Lock timeout. The lid monitoring will check that the lid open or close order occured in this timeframe 
        /// </summary>
        public int LidLockTimeoutAfterSendCde => _lidLockTimeoutAfterSendCde;

        /// <summary>
        /// The array has one entry per thermocycler, indexed by (int)ThermoID.
        /// </summary>
        private int[] _lidLockDuration = new int[2];
        public int TC1LidLockDuration => _lidLockDuration[0];
        public int TC2LidLockDuration => _lidLockDuration[1];

        #endregion


        #region Constructor

        /// <summary>
        /// Instantiation of the cartridge tank manager, the pump and the identification of the main parameters.
        /// </summary>
        /// <param name="pressureCheck">pressure check instance</param>
        /// <param name="parameterManager">parameter manager instance</param>
        /// <param name="cmdManager">command manager instance</param>
        /// <param name="inputOutputSensors">input and outputs instance</param>
        public Pressure(IPressureCheck pressureCheck, IParametersManager parameterManager, IRoboticCmdManager cmdManager, IInputOutputSensors inputOutputSensors) : base(parameterManager, cmdManager)
        {
            // The reply objects are allocated up front, so the Read methods return default values
            // before the first board read instead of failing.
            _BDataCurrentPressures = new BData_10_ReadPressures();
            // These arrays have one entry per thermocycler and are indexed by (int)ThermoID, so
            // the ids are expected to be 0 and 1.
            _BDataCurrentRegulThermo = new BData_0A_ReadRegulThermo[] { new BData_0A_ReadRegulThermo(), new BData_0A_ReadRegulThermo() };
            _BDataThermoCalibrations = new BData_12_ReadCalibration[] { new BData_12_ReadCalibration(), new BData_12_ReadCalibration() };
            _inputOutputSensors = inputOutputSensors;
            _pressureCheck = pressureCheck;
            // The checker keeps a back-reference to this module, so it must be set before
            // LoadParameters or Initialize uses the checker.
            _pressureCheck.Module = this;
            _monitoringInternalTemperatureTask = null;
            _monitoringPressureTask = null;
            // This stays true unless changed externally. When true, Initialize talks to the board.
            IsBoardConnected = true; //by default we suppose that board is connected
        }
        #endregion

        #region Public Methods

        ///<inheritdoc/>
        public void LoadParameters()
        {
            // We load first the parameters of the pressure checker module
            _pressureCheck.LoadParameters();

            // The checker's parameters are loaded before this module's own parameters.
            LoadPressureParameters();
        }

        ///<inheritdoc/>
        public (float MinPressure, float MaxPressure) GetPressureRange()
        {
            // The lower bound is always 0 and the upper bound is the thermocycler maximum loaded
            // from parameters, so this is only valid after LoadParameters.
            return (0, _maxPressureThermocycler);
        }

        ///<inheritdoc/>
        public override void Initialize()
        {
            base.Initialize();

            // When the board is marked as disconnected, all board setup is skipped but the module
            // is still marked Initialized.
            if (IsBoardConnected == true)
            {
                // First we check that the calibration of the thermocyclers on board by comparing them with the parameters
                _pressureCheck.CheckThermocyclersCalibrationMatchesParameters();

                // Set max pressures of the tank and the thermocyclers
                SetPressureLimits(_maxPressureTank, _maxPressureThermocycler);

                // Hysteresis of the tank
                // Value of overshoot in pressure in the thermocyclers
                SetParameters(_hysteresisTank, _hysteresisThermocycler, _pressureTimeoutRegulation, _pressureDragOvershoot);

                SetFanPWM(_param_GeneralFanPWMHighSpeed, _param_GeneralFanPWMLowSpeed, _param_GeneralTempThresholdHigh, _param_GeneralTempThresholdLow);

                SetPumpOperationTimeout(_pumpOperationTimeout);

                // Fix the pwm value
                SetPWM(_pumpPWM);

                SetGeneralFanActivation(true);

                //We start the tank pressurization at the default pressure.
                SetRegulationTank(true, _defaultPressureTank);

                //We wait for the tank to reach the minimum pressure to operate.
                if (_pressureCheck.CheckAndWaitTankPressureToReach(_pressureTankMinValueToOperate,
                    _pressureTankInitTimeout) == false)
                {
                    // Tank regulation is turned off before throwing, so a failed initialization
                    // does not leave the pump running.
                    SetRegulationTank(false, _defaultPressureTank);
                    throw new ManagedException(ErrorCodes.PressureThresholdReached, "Pressure initialization. The minimum operating pressure is not reached");
                }
            }

            ChangeStatus(false, ModuleStatus.Initialized);
        }

        /// <summary>
        /// Starts the pressure monitoring
        /// </summary>
        public void StartPressureMonitoring()
        {
            // A second start while a task exists, or a start before the module is Running, only
            // logs a warning.
            if (Status == ModuleStatus.READY && _monitoringPressureTask == null)
            {
                Trace.TraceInformation("Pressure - StartPressureMonitoring");
                _monitoringPressureToken = new CancellationTokenSource();
                // The field keeps the continuation, not the monitoring task itself. The
                // continuation runs only when the loop faults: it reports the error and clears the
                // field so monitoring can be started again. If the loop ends without a fault, the
                // continuation is cancelled instead.
                _monitoringPressureTask = Task.Run(TankMonitoring, _monitoringPressureToken.Token).ContinueWith((t) =>
                {
                    Trace.TraceWarning(t.Exception?.Message + ": Pressure monitoring stopped");
                    NotifyException(t.Exception?.GetBaseException());
                    // This is called from the fault continuation so the task field goes back to
                    // null. Without it, StartPressureMonitoring would refuse to restart after a
                    // fault.
                    StopPressureMonitoring();
                }
                    , TaskContinuationOptions.OnlyOnFaulted);
            }
            else
            {
                Trace.TraceWarning("Trying to start Pressure pressure monitoring when module is not initialized or task is already started!");
            }
        }

        /// <summary>
        /// Stops the pressure monitoring
        /// </summary>
        public void StopPressureMonitoring()
        {
            try
            {
                if (_monitoringPressureToken != null)
                {
                    _monitoringPressureToken.Cancel();
                }

                // Waiting is bounded at 2000 ms, longer than the loop's 1000 ms sleep, so Stop
                // returns even while the loop is sleeping. Because the field holds a continuation
                // that is cancelled when the loop ends normally, Wait can throw. The empty catch
                // and the finally make sure the field is still cleared.
                _monitoringPressureTask?.Wait(2000);
                _monitoringPressureTask?.Dispose();
            }
            catch { }
            finally
            {
                _monitoringPressureTask = null;
                Trace.TraceInformation("Pressure - StopPressureMonitoring");
            }
        }

        /// <summary>
        /// Start the monitoring of the internal temperature of the instrument
        /// </summary>
        public void StartInternalTemperatureMonitoring()
        {
            // A second start while a task exists, or a start before the module is Running, only
            // logs an error.
            if (Status == ModuleStatus.READY && _monitoringInternalTemperatureTask == null)
            {
                Trace.TraceInformation("Pressure - StartInternalTemperatureMonitoring");
                _monitoringInternalTemperatureToken = new CancellationTokenSource();
                _monitoringInternalTemperatureTask = Task.Run(() =>
                {
                    //Force event close if needed
                    _pressureCheck.ForceInvokeInternalTemperatureStatusChange = true;
                    InternalTemperatureMonitoring();
                }, _monitoringInternalTemperatureToken.Token).ContinueWith((t) =>
                {
                    Trace.TraceWarning(t.Exception?.Message + ": Pressure internal temperature monitoring stopped");
                    NotifyException(t.Exception?.GetBaseException());
                    // This clears the task field after a fault so internal temperature monitoring
                    // can be started again.
                    StopInternalTemperatureMonitoring();
                }
                    , TaskContinuationOptions.OnlyOnFaulted);
            }
            else
            {
                Trace.TraceError("Trying to start Pressure internal temperature monitoring when module is not initialized or task already started!");
            }
        }

        /// <summary>
        /// Stops the internal temperature monitoring
        /// </summary>
        public void StopInternalTemperatureMonitoring()
        {
            try
            {
                if (_monitoringInternalTemperatureToken != null)
                {
                    _monitoringInternalTemperatureToken.Cancel();
                }

                // The 10000 ms wait covers the internal temperature loop's 5000 ms sleep. As with
                // pressure monitoring, Wait on a cancelled continuation throws, and the finally
                // still resets the field.
                _monitoringInternalTemperatureTask?.Wait(10000);
                _monitoringInternalTemperatureTask?.Dispose();
            }
            catch { }
            finally
            {
                _monitoringInternalTemperatureTask = null;
                Trace.TraceInformation("Pressure - StopInternalTemperatureMonitoring");
            }
        }

        /// <summary>
        /// Activate or stop cycle and pressurization regulation on the thermocyclers
        /// Usefull for error or stop
        /// </summary>
        public void StopAnyThermoRegulations()
        {
            // The solenoid valves are released first, then cycles are stopped on both
            // thermocyclers, and only then is pressure regulation stopped. Every step is sent for
            // both thermocyclers whatever their current state.
            SetEletrovalveThermocycler(ThermoID.TC1, false);
            SetEletrovalveThermocycler(ThermoID.TC2, false);

            // With activation false, the iteration count and step ids are unused, so zeros are
            // sent.
            LaunchCycle(ThermoID.TC1, 0, 0, 0, 0, 0, false);
            LaunchCycle(ThermoID.TC2, 0, 0, 0, 0, 0, false);

            StopRegulationThermocycler(ThermoID.TC1);
            StopRegulationThermocycler(ThermoID.TC2);
        }

        #region PressureStatuses

        /// <summary>
        /// Activate or stop the tank pressure regulation with a pressure setpoint
        /// </summary>
        /// <param name="activation">Activation / stop</param>
        /// <param name="pressureSetPoint">Pressure target</param>
        public void SetRegulationTank(bool activation, ushort pressureSetPoint)
        {
            BData_03_WriteRegulTank BData = new BData_03_WriteRegulTank()
            {
                sActivation = activation,
                sPressureSetPoint = pressureSetPoint,
            };

            PressureBoardDriver.ExecuteBoardCommand(BData);
        }

        /// <summary>
        /// Check if pressure regulation is activated on tank
        /// </summary>
        /// <returns></returns>
        public bool GetRegulationTankState()
        {
            BData_04_ReadRegulTank BData = new BData_04_ReadRegulTank();
            PressureBoardDriver.ExecuteBoardCommand(BData);
            return BData.rActiv;
        }

        /// <summary>
        /// Set the global parameters for the cyclers : 
        /// Hysteresis for the tank
        /// Hysteresis for cyclers
        /// Operational timeout : will stop the pressure regulation when timeout is reached (* 1sec)
        /// Dragging overshoots : will overshoot of the corresponding pressure value (50=0.5Kpa)
        /// </summary>
        /// <param name="pressureTank">Tank safety hysteresis</param>
        /// <param name="pressureThermo">Cyclers safety hysteresis</param>
        /// <param name="timeout">regulation timeout in ms</param>
        /// <param name="dragOvershoot">Dragging overshoots in Kpa*100 (50=0.5Kpa)</param>
        public void SetParameters(ushort pressureTank, ushort pressureThermo, int timeout, ushort dragOvershoot)
        {
            BData_0E_WriteParameters BData = new BData_0E_WriteParameters()
            {
                sPressureTankHysteresis = pressureTank,
                sPressureThermoHysteresis = pressureThermo,
                sTimeoutReg = Math.Min((ushort)6000, (ushort)(timeout / 1000)),
                sDragOvershoot = dragOvershoot
            };
            PressureBoardDriver.ExecuteBoardCommand(BData);
        }

        /// <summary>
        /// Set the maximum pressure for the tank and the cyclers.
        /// When it is reached, the regulation stops
        /// </summary>
        /// <param name="pressureTank"></param>
        /// <param name="pressureThermo"></param>
        public void SetPressureLimits(ushort pressureTank, ushort pressureThermo)
        {
            BData_0C_WritePressureLimits BData = new BData_0C_WritePressureLimits()
            {
                sPressureTankMax = pressureTank,
                sPressureThermoMax = pressureThermo,
            };
            PressureBoardDriver.ExecuteBoardCommand(BData);
        }

        /// <summary>
        /// Set the calibration of the thermocycler on the board
        /// </summary>
        /// <param name="thermo">Thermocycler id</param>
        /// <param name="slopeADC">Board ADC slope</param>
        /// <param name="offsetADC">Board ADC offset</param>
        /// <param name="DAC10V">Board DAC for 1 bar</param>
        public void SetThermocyclerCalibrationBoard(ThermoID thermo, float slopeADC, float offsetADC, ushort DAC10V)
        {
            BData_11_WriteCalibration BData = new BData_11_WriteCalibration()
            {
                sNumThermo = thermo,
                sSlopeADC = slopeADC,
                sOffsetADC = offsetADC,
                sDAC10V = DAC10V
            };
            PressureBoardDriver.ExecuteBoardCommand(BData);
        }

        /// <summary>
        /// Set the calibration of the thermocycler in the parameter managers
        /// </summary>
        /// <param name="thermo">Thermocycler id</param>
        /// <param name="slopeADC">Board ADC slope</param>
        /// <param name="offsetADC">Board ADC offset</param>
        /// <param name="DAC10V">Board DAC for 1 bar</param>
        public void SetThermocyclerCalibrationParameters(ThermoID thermo, float slopeADC, float offsetADC, ushort DAC10V)
        {

            // Parameter names are 1-based: Thermo1 maps to Valve1 and Thermo2 to Valve2. A missing
            // name makes the cast or the access below fail.
            Parameter ADCSlope = (Parameter)ParametersManager.GetParameter($"Pressure.Valve{(int)thermo + 1}.ADCSlope");
            Parameter ADCOffset = (Parameter)ParametersManager.GetParameter($"Pressure.Valve{(int)thermo + 1}.ADCOffset");
            Parameter DAC10v = (Parameter)ParametersManager.GetParameter($"Pressure.Valve{(int)thermo + 1}.DACValue1Bar");

            ADCSlope.Value = slopeADC;
            // Each value is flagged as adjusted, and all three are set before a single Update, so
            // the stored calibration changes as one set.
            ADCSlope.IsAdjusted = true;
            ADCOffset.Value = offsetADC;
            ADCOffset.IsAdjusted = true;
            DAC10v.Value = DAC10V;
            DAC10v.IsAdjusted = true;

            ParametersManager.SetParameter(ADCSlope);
            ParametersManager.SetParameter(ADCOffset);
            ParametersManager.SetParameter(DAC10v);
            ParametersManager.Update();
        }

        /// <summary>
        /// Get the calibration values of a given thermocycler from the board for the ADC
        /// </summary>
        /// <param name="thermo">Thermocycler id</param>
        public void GetThermocyclerCalibrationFromBoard(ThermoID thermo)
        {
            // The same reply object is reused for each thermocycler. ReadThermocyclerADCSlope,
            // ReadThermocyclerADCOffset and ReadThermocyclerDAC10V return whatever this call last
            // fetched, so call it first.
            _BDataThermoCalibrations[(int)thermo].sNumThermo = thermo;
            PressureBoardDriver.ExecuteBoardCommand(_BDataThermoCalibrations[(int)thermo]);
        }

        public float ReadThermocyclerADCSlope(ThermoID thermo)
        {
            return _BDataThermoCalibrations[(int)thermo].rSlopeADC;
        }

        public float ReadThermocyclerADCOffset(ThermoID thermo)
        {
            return _BDataThermoCalibrations[(int)thermo].rOffsetADC;
        }

        public ushort ReadThermocyclerDAC10V(ThermoID thermo)
        {
            return _BDataThermoCalibrations[(int)thermo].rDAC10V;
        }

        /// <summary>
        /// Get the calibration of the thermocycler from the parameters
        /// </summary>
        /// <param name="thermo">Thermocycler id</param>
        /// <returns></returns>
        public (float SlopeADC, float OffsetADC, ushort DAC10V) GetThermocyclerCalibrationFromParameters(ThermoID thermo)
        {
            // Slope value
            float valueSlopeADCFromParam = ParametersManager.GetParameter($"Pressure.Valve{(int)thermo + 1}.ADCSlope").GetValue().GetSingle();

            // Offset value
            float valueOffsetADCFromParam = ParametersManager.GetParameter($"Pressure.Valve{(int)thermo + 1}.ADCOffset").GetValue().GetSingle();

            // DAC 10 volt
            ushort valueDAC10VFromParam = ParametersManager.GetParameter($"Pressure.Valve{(int)thermo + 1}.DACValue1Bar").GetValue().GetUInt16();

            return (valueSlopeADCFromParam, valueOffsetADCFromParam, valueDAC10VFromParam);
        }

        /// <summary>
        /// Get all the information of the current pressures
        /// </summary>
        public void GetPressuresInformationFromBoard()
        {
            var now = Environment.TickCount;

            // Board reads are limited to one every 200 ms, and callers within that window get the
            // cached values. Environment.TickCount wraps around, but subtracting the two int
            // values still gives the right elapsed time across the wrap. The last-update time
            // starts at 0, so the first call normally reads the board.
            if ((TimeSpan.FromMilliseconds(unchecked((uint)(now - _pressuresInformationLastUpdateTime)))) > TimeSpan.FromMilliseconds(200))
            {
                _pressuresInformationLastUpdateTime = now;
                PressureBoardDriver.ExecuteBoardCommand(_BDataCurrentPressures);
            }
        }

        /// <summary>
        /// Get the current tank pressure
        /// </summary>
        /// <returns>Tank pressure in kPa</returns>
        public float ReadPressureTank()
        {
            return _BDataCurrentPressures.rPressureTank;
        }

        /// <summary>
        /// Get the current pressure of a given thermocycler
        /// </summary>
        /// <param name="thermo">Thermocycler ID</param>
        /// <returns>Thermocycler pressure in kPa</returns>
        public float ReadPressureThermocycler(ThermoID thermo)
        {
            return _BDataCurrentPressures.rPressureThermo[(int)thermo];
        }

        /// <summary>
        /// Check if a given thermocycler is in regulation
        /// </summary>
        /// <param name="thermo">Thermocycler id</param>
        /// <returns></returns>
        public bool IsThermoInRegulation(ThermoID thermo)
        {
            return _BDataCurrentPressures.rThermoRegulActiv[(int)thermo];
        }

        /// <summary>
        /// Is the thermo pressurize (and not vacuumise)
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        public bool IsThermoInRegulationRegulated(ThermoID thermo)
        {
            return _BDataCurrentPressures.rThermoRegulated[(int)thermo];
        }

        /// <summary>
        /// Get if a given thermo is triggering an error
        /// </summary>
        /// <param name="thermo">Thermocycler Id</param>
        /// <returns>Is error thermo</returns>
        public bool ReadThermoPressureError(ThermoID thermo)
        {
            return _BDataCurrentPressures.rThermoError[(int)thermo];
        }

        public bool ReadPumpOperationTimeout()
        {
            return _BDataCurrentPressures.rPumpOperationTimeout;
        }


        /// <summary>
        /// Set the regulation for a given thermocycler
        /// </summary>
        /// <param name="thermo">Id thermocycler</param>
        /// <param name="activation">Activation / stop</param>
        /// <param name="pressure">Pressure in kPa</param>
        /// <param name="slope">Slope for dragging</param>
        public void SetRegulationThermocycler(ThermoID thermo, bool activation, ushort pressure, float slope)
        {
            BData_09_WriteRegulThermo BData = new BData_09_WriteRegulThermo()
            {
                sNumThermo = thermo,
                sActivation = activation,
                sPressureSetPoint = pressure,
                sPressureSlope = slope
            };

            PressureBoardDriver.ExecuteBoardCommand(BData);
        }

        /// <summary>
        /// Stop the regulation of the thermocyclers
        /// </summary>
        /// <param name="thermo"></param>
        public void StopRegulationThermocycler(ThermoID thermo)
        {
            // Only the thermocycler id and the stop flag are set; the set point and slope keep
            // their default values.
            BData_09_WriteRegulThermo BData = new BData_09_WriteRegulThermo()
            {
                sNumThermo = thermo,
                sActivation = false,
            };

            PressureBoardDriver.ExecuteBoardCommand(BData);
        }

        /// <summary>
        /// Get the regulation activation state and pressure set point for a given thermocycler
        /// </summary>
        /// <param name="thermo">Id thermocycler</param>
        public void GetRegulationThermocycler(ThermoID thermo)
        {
            // ReadActivationThermocycler and GetLastPressureSetPointAndSlope read this cached
            // reply, so they reflect the last call to this method for that thermocycler.
            _BDataCurrentRegulThermo[(int)thermo].sNumThermo = thermo;
            PressureBoardDriver.ExecuteBoardCommand(_BDataCurrentRegulThermo[(int)thermo]);
        }

        /// <summary>
        /// Is thermocycler regulation activated
        /// </summary>
        /// <param name="thermo">Id thermocycler</param>
        /// <returns></returns>
        public bool ReadActivationThermocycler(ThermoID thermo)
        {
            return _BDataCurrentRegulThermo[(int)thermo].rActiv;
        }

        /// <summary>
        /// Gets the latest pressure set point
        /// </summary>
        /// <param name="thermo">The thermo</param>
        /// <param name="setupPoint">The received setpoint</param>
        /// <param name="slope">The received slope</param>
        public void GetLastPressureSetPointAndSlope(ThermoID thermo, out uint setupPoint, out float slope)
        {
            setupPoint = _BDataCurrentRegulThermo[(int)thermo].rPressureSetPoint;
            slope = _BDataCurrentRegulThermo[(int)thermo].rPressureSlope;
        }

        /// <summary>
        /// Lock or unlock the lid of the given thermocycler using electrovalve
        /// And also checks
        /// </summary>
        /// <param name="thermo"> Thermocycler used </param>
        /// <param name="lck">Lock or unlock the lid</param>
        /// <param name="mode">Calling mode</param>
        public IRoboticCmd ThermocyclerLidLock(ThermoID thermo, bool lck, CallingMode mode)
        {
            var cmd = CommandManager.RunCmd(() =>
            {
                SetEletrovalveThermocycler(thermo, lck);

                // The timestamp is taken right after the valve order is given, so the 100 ms
                // settle sleep counts toward the lid lock timeout.
                int timeToSendCdeMs = Environment.TickCount;
                //Note : Sleep to wait for the electrovalve to pumbs
                Thread.Sleep(100);

                //Check that electrovalve commands matches the given "lck" 
                var isActive = GetElectrovalveThermocycler(thermo);
                // A null result means the valve state could not be read, so only a definite
                // mismatch raises an error.
                if (isActive.HasValue == true && isActive.Value != lck)
                {
                    //Raise exception
                    throw new ManagedException($"Failure to control the lid lock solenoid valve (to {(lck ? "lock" : "unlock")} state)");
                }


                //Wait until Lock and Unlock sensors are in the desired state
                //Note : Max time to excute the order is defined by a parameter
                while ((TimeSpan.FromMilliseconds(Environment.TickCount - timeToSendCdeMs))
                    < TimeSpan.FromMilliseconds(_lidLockTimeoutAfterSendCde))
                {
                    _inputOutputSensors.ReadThermoSensors(thermo);

                    LidLockStatus locked = thermo == ThermoID.TC1 ? _inputOutputSensors.LockedLid1Sensor : _inputOutputSensors.LockedLid2Sensor;
                    LidUnlockStatus unlocked = thermo == ThermoID.TC1 ? _inputOutputSensors.UnlockedLid1Sensor : _inputOutputSensors.UnlockedLid2Sensor;

                    // The two sensors must agree. For a lock, the lock sensor must read Locked and
                    // the unlock sensor Unlocked; for an unlock, the reverse. A single sensor in
                    // the right state is not enough, and polling continues every 200 ms.
                    if ((lck && (locked == LidLockStatus.Locked) && (unlocked == LidUnlockStatus.Unlocked))
                     || (lck == false && (locked == LidLockStatus.NotLocked) && (unlocked == LidUnlockStatus.NotUnlocked)))
                    {
                        // Operation was done
                        _lidLockDuration[(int)thermo] = Environment.TickCount - timeToSendCdeMs;
                        Trace.TraceInformation($"{nameof(Pressure)}-{nameof(ThermocyclerLidLock)}: {thermo} done in {_lidLockDuration[(int)thermo]}ms");
                        return;
                    }
                    else
                    {
                        Thread.Sleep(200);
                    }
                }

                //If we did not find the good state with the sensors 
                if (lck)
                {
                    //Raise exception
                    throw new ManagedException(
                        thermo == ThermoID.TC1 ? ErrorCodes.TC1LidLockError : ErrorCodes.TC2LidLockError,
                        $"{thermo} {"Failure of the lid lock control"}");
                }
                else
                {
                    //Raise exception
                    throw new ManagedException(
                        thermo == ThermoID.TC1 ? ErrorCodes.TC1LidUnlockError : ErrorCodes.TC2LidUnlockError,
                        $"{thermo} {"Failure of the lid unlock control"}");
                }
            });

            //If calling mode is asynchronous then return
            if (mode == CallingMode.Nonblocking)
            {
                // In asynchronous mode the caller gets the running command and must wait for it
                // itself. Errors then surface only through that wait.
                return cmd;
            }

            // A timeout of -1 waits without limit, and true makes any exception from the command
            // propagate to the synchronous caller.
            return CommandManager.WaitEndCmd(cmd, -1, true);
        }

        /// <summary>
        /// Control the electrovalve of a given thermocycler
        /// </summary>
        /// <param name="thermo">Thermocycler</param>
        /// <param name="lck">Lock or unlock</param>
        public void SetEletrovalveThermocycler(ThermoID thermo, bool lck)
        {
            _inputOutputSensors.SetSolenoidValveOutput(thermo == ThermoID.TC1 ? SolenoidValves.LidLockTC1 : SolenoidValves.LidLockTC2, lck);
        }

        /// <summary>
        /// Check if an eletrovalve of a given thermocycler is on
        /// </summary>
        /// <param name="thermo">Thermocycler id</param>
        /// <returns>Thermocycler eletrovalve is activated</returns>
        public bool? GetElectrovalveThermocycler(ThermoID thermo)
        {
            return _inputOutputSensors.IsSolenoidValveActive(thermo == ThermoID.TC1 ? SolenoidValves.LidLockTC1 : SolenoidValves.LidLockTC2);
        }

        /// <summary>
        /// Wait for a command to be finished
        /// </summary>
        /// <param name="cmd">Command you want to wait</param>
        /// <param name="throwException">Should an exception be throw</param>
        /// <returns>Command that finished</returns>
        public IRoboticCmd WaitEndCmd(IRoboticCmd cmd, int timeout, bool throwException = false)
        {
            return CommandManager.WaitEndCmd(cmd, timeout, throwException);
        }

        /// <summary>
        /// Check tank pressure regulation status
        /// </summary>
        /// <returns>Is tank regulating</returns>
        public bool IsTankInPressureRegulation()
        {
            return _BDataCurrentPressures.rTankRegulActiv;
        }
        /// <summary>
        /// Expose information if the tank is in pressure regulation (in order to establish the pressure) or in safety mode (just checking it's in the range)
        /// </summary>
        /// <returns>Is tank Regulated</returns>
        public bool IsTankInPressureRegulationRegulated()
        {
            return _BDataCurrentPressures.rTankRegulated;
        }
        /// <summary>
        /// Fix the parameters for a launch command for a given thermocycler
        /// </summary>
        /// <param name="thermo">Thermocycler id</param>
        /// <param name="nbit">Number of cycle iterations</param>
        /// <param name="idsc">ID of the steps cycle start</param>
        /// <param name="idec">ID of the steps cycle end</param>
        /// <param name="idsb">ID of the starting step at first launch</param>
        /// <param name="ideb">ID of the starting step for the next iterations</param>
        /// <param name="activation">Start / stop cycle steps</param>
        public void LaunchCycle(ThermoID thermo, byte nbit, byte idsc, byte idec, byte idsb, byte ideb, bool activation)
        {
            // The start-of-first-launch id goes to sIDSL and the start-for-next-iterations id goes
            // to sIDEL, so the parameter order differs from the field names.
            BData_01_WriteCycleActivation BData = new BData_01_WriteCycleActivation()
            {
                sNumThermo = thermo,
                sNumIter = nbit,
                sIDSC = idsc,
                sIDEL = ideb,
                sIDEC = idec,
                sIDSL = idsb,
                sActivation = activation,
            };
            PressureBoardDriver.ExecuteBoardCommand(BData);
        }

        /// <summary>
        /// Get the cycle states of a specified thermocyler
        /// </summary>
        /// <param name="thermo">Thermocycler id</param>
        /// <returns>[0] cycler ended [1] error [2] error id</returns>
        public (bool FlagLaunchCycle, bool FlagCycling, byte IsFinaleStep) GetCycleStates(ThermoID thermo)
        {
            BData_02_ReadCycleState BData = new BData_02_ReadCycleState();
            BData.sNumThermo = thermo;
            PressureBoardDriver.ExecuteBoardCommand(BData);
            bool endCycle = BData.rEndCycle;
            bool error = BData.rError;
            byte idErr = BData.rIdErr;
            return (endCycle, error, idErr);
        }

        /// <summary>
        /// Set a cycle step of the cycle for a specified thermocycler
        /// </summary>
        /// <param name="thermo">Thermocycler id</param>
        /// <param name="cycleStep">Step id</param>
        /// <param name="duration">Time in seconds</param>
        /// <param name="pressure">Pressure in kPa</param>
        /// <param name="slope">Pressure slope for dragging</param>
        public void SetCycleStep(ThermoID thermo, byte cycleStep, ushort duration, ushort pressure, float slope)
        {
            BData_05_WriteCycleStep BData = new BData_05_WriteCycleStep()
            {
                sNumThermo = thermo,
                sStepId = cycleStep,
                sDuration = duration,
                sPressureSetPoint = pressure,
                sSlope = slope,
            };

            PressureBoardDriver.ExecuteBoardCommand(BData);
        }

        /// <summary>
        /// Send the cycle steps to a thermocycler
        /// </summary>
        /// <param name="thermo">Thermocycler id</param>
        public void SendCycleSteps(ThermoID thermo)
        {
            // Steps are sent in list order with their own ids. Send them before SendLaunchCycle so
            // the board has every step the launch range refers to.
            for (int i = 0; i < Pressurecycle.StepsList.Count; i++)
            {
                PStep step = Pressurecycle.StepsList[i];
                SetCycleStep(thermo, step.Id, step.Duration, step.Pressure, step.Slope);
            }
        }

        /// <summary>
        /// Launch the cycle of a thermocycler
        /// </summary>
        /// <param name="thermo">Thermocycler id</param>
        /// <param name="activation">Launch / cancel</param>
        public void SendLaunchCycle(ThermoID thermo, bool activation)
        {
            // Pressurecycle must be set and its StepsList must not be empty. The range runs from
            // the first to the last step in list order, both starting ids are the first step, and
            // an iteration count of 0 is sent.
            LaunchCycle(thermo, 0/*nbIter*/, Pressurecycle.StepsList[0].Id/*first step id*/,
                Pressurecycle.StepsList[Pressurecycle.StepsList.Count - 1].Id/*Last step id*/,
                Pressurecycle.StepsList[0].Id/*Start step id first iter*/,
                Pressurecycle.StepsList[0].Id/*Start step id during cycles*/,
                activation);
        }

        /// <summary>
        /// Apply the PWM parameter for the pumps
        /// </summary>
        /// <param name="pwmValue"></param>
        public void SetPWM(byte pwmValue)
        {
            BData_0B_WritePWM BData = new BData_0B_WritePWM()
            {
                sPWM = pwmValue,
            };
            PressureBoardDriver.ExecuteBoardCommand(BData);
        }

        /// <summary>
        /// Fix the activation of the general fan of the instrument
        /// </summary>
        /// <param name="activation">Activation / Stop</param>
        public void SetGeneralFanActivation(bool activation)
        {
            BData_Q_WriteGeneralFanActivation BData = new BData_Q_WriteGeneralFanActivation()
            {
                sActivation = activation,
            };

            PressureBoardDriver.ExecuteBoardCommand(BData);
        }

        #endregion



        #endregion

        #region Private Methods

        /// <summary>
        /// Method for simulation use. Not to be used in any context
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public bool PressureModule_Simulation()
        {
            throw new System.NotImplementedException("PressureModule_Simulation : function should only be used for simulation setting");
        }

        /// <summary>
        /// Loads all parameters needed by the pressure module
        /// </summary>
        /// <exception cref="ManagedException"> Exception raised when a parameter is not load</exception>
        private void LoadPressureParameters()
        {
            try
            {
                // Any missing or wrongly typed parameter aborts the whole load, leaving fields
                // read so far set and the rest unchanged.
                _defaultPressureTank = ParametersManager.GetParameter("Tank.PressureDefault").GetValue().GetUInt16();
                _minPressureTank = ParametersManager.GetParameter("Tank.PressureMin").GetValue().GetUInt16();
                _maxPressureTank = ParametersManager.GetParameter("Tank.PressureMax").GetValue().GetUInt16();
                _hysteresisTank = ParametersManager.GetParameter("Tank.Hysteresis").GetValue().GetUInt16();
                _pressureTankMinValueToOperate = ParametersManager.GetParameter("Tank.PressureMinValueToOperate").GetValue().GetUInt16();
                _pressureTankInitTimeout = ParametersManager.GetParameter("Tank.PressureInitTimeout").GetValue().GetInt32();

                _pumpPWM = ParametersManager.GetParameter("Tank.PumpPWM").GetValue().GetByte();
                _pumpOperationTimeout = ParametersManager.GetParameter("Tank.PumpOperationTimeout").GetValue().GetUInt16();

                _defaultPressureThermocycler = ParametersManager.GetParameter("Thermocycler.PressureDefault").GetValue().GetUInt16();
                _defaultSlopeThermocycler = ParametersManager.GetParameter("Thermocycler.SlopeDefault").GetValue().GetSingle();
                _maxPressureThermocycler = ParametersManager.GetParameter("Thermocycler.PressureMax").GetValue().GetUInt16();
                _hysteresisThermocycler = ParametersManager.GetParameter("Thermocycler.Hysteresis").GetValue().GetUInt16();

                _lidLockTimeoutAfterSendCde = ParametersManager.GetParameter("Pressure.LidLockTimeout").GetValue().GetInt32();
                _pressureTimeoutRegulation = ParametersManager.GetParameter("Pressure.TimeoutRegulation").GetValue().GetInt32();
                _pressureDragOvershoot = ParametersManager.GetParameter("Pressure.DragOvershoot").GetValue().GetUInt16();

                _internalTemperatureWarning = ParametersManager.GetParameter("Temperature.InternalTemperatureWarning").GetValue().GetSingle();
                _internalTemperatureMax = ParametersManager.GetParameter("Temperature.InternalTemperatureMax").GetValue().GetSingle();
                _param_GeneralFanPWMHighSpeed = ParametersManager.GetParameter("Temperature.GeneralFanPWMHighSpeed").GetValue().GetByte();
                _param_GeneralFanPWMLowSpeed = ParametersManager.GetParameter("Temperature.GeneralFanPWMLowSpeed").GetValue().GetByte();
                _param_GeneralTempThresholdHigh = ParametersManager.GetParameter("Temperature.GeneralFanTemperatureThresholdHigh").GetValue().GetSingle();
                _param_GeneralTempThresholdLow = ParametersManager.GetParameter("Temperature.GeneralFanTemperatureThresholdLow").GetValue().GetSingle();
            }
            catch (Exception e)
            {
                Trace.TraceError($"Impossible to read pressure parameter : {e.Message}");
                // The original message is only traced; callers receive the generic
                // PARAMETER_LOADING error.
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }
        }

        /// <summary>
        /// Monitors the tank pump and the tank's pressure
        /// </summary>
        private void TankMonitoring()
        {
            // Cancellation is checked once per pass, so stopping can take up to the 1000 ms sleep.
            while (!_monitoringPressureToken.IsCancellationRequested)
            {
                _pressureCheck.CheckTankPressureIsAboveThreshold(_pressureTankMinValueToOperate, true);
                _pressureCheck.CheckPumpOperationTime();

                Thread.Sleep(1000);
            }
        }

        #region Fan PWM

        /// <summary>
        /// Set the PWM values for each fan speed and the temperature thresholds
        /// </summary>
        /// <param name="fanPwmHSpd">PWM value to fix for high speed</param>
        /// <param name="fanPwmLSpd">PWM value to fix for low speed</param>
        /// <param name="tempHigh">Temperature threshold for switching to high speed</param>
        /// <param name="tempLow">Temperature threshold for switching to low speed</param>
        private void SetFanPWM(byte fanPwmHSpd, byte fanPwmLSpd, float tempHigh, float tempLow)
        {
            BData_h_WriteFanPWM BData = new BData_h_WriteFanPWM()
            {
                sFanPWMHighSpeed = fanPwmHSpd,
                sFanPWMLowSpeed = fanPwmLSpd,
                sTempThresholdHigh = tempHigh,
                sTempThresholdLow = tempLow,
            };

            PressureBoardDriver.ExecuteBoardCommand(BData);
        }

        #endregion

        #region Temperature

        /// <summary>
        /// Gets the temperature of the internal and the input board.
        /// </summary>
        public void GetInOutTemperaturesFromBoard()
        {
            _inputOutputSensors.GetInOutTemperaturesFromBoard();
        }

        /// <summary>
        /// Read last temperature of the internal input
        /// </summary>
        /// <returns></returns>
        public float ReadInternalTemperature()
        {
            return _inputOutputSensors.ReadInternalTemperature();
        }

        /// <summary>
        /// Monitors the internal temperature of the instrument
        /// </summary>
        private void InternalTemperatureMonitoring()
        {
            // Cancellation is checked once per pass, so stopping can take up to the 5000 ms sleep.
            while (!_monitoringInternalTemperatureToken.IsCancellationRequested)
            {
                _pressureCheck.CheckInternalTemperature();

                Thread.Sleep(5000);
            }
        }

        #endregion

        #region Pump

        /// <summary>
        /// The value is sent unchanged; its unit is whatever the board expects for the pump
        /// operation limit.
        /// </summary>
        private void SetPumpOperationTimeout(ushort timeout)
        {
            BData_13_WriteMaxOperationPump BData = new BData_13_WriteMaxOperationPump()
            {
                sMaxOperationTime = timeout
            };

            PressureBoardDriver.ExecuteBoardCommand(BData);
        }
        #endregion

        /// <summary>
        /// Only a managed exception, directly or one level inside, is forwarded to subscribers.
        /// Other exceptions and null are traced by the caller and otherwise dropped.
        /// </summary>
        private void NotifyException(Exception exception)
        {
            if (exception is null)
            {
                return;
            }
            else if (exception is IManagedException me)
            {
                ManagedExceptionOccured?.Invoke(me);
            }
            else if (exception.InnerException is IManagedException ime)
            {
                ManagedExceptionOccured?.Invoke(ime);
            }
        }

        #endregion
    }
}
