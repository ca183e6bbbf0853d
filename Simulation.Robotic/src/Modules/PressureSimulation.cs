/*
 * Wraps a pressure module behind the same IPressure contract, so callers can run against the
 * hardware, against a fully simulated module, or against the hardware with scenario behaviour
 * added. Each call first asks IsModuleInSimulationMode. When that is true, the call answers from
 * this object's fields or from the persistent store and never reaches the board. Otherwise it goes
 * through RoboticManager.Execute, usually wrapped in SimulateMethod together with delegates paired
 * with scenario values such as Normal or ModuleInError. Setters record their arguments before the
 * mode check, so later simulated reads return the last values set. Simulated pressure-cycle timing
 * needs SendLaunchCycle to be called before GetCycleStates.
 */
using CommonData.Managers;
using CommonException;
using CommonException.Data;
using Robotic;
using Robotic.Pressure;
using Simulation.Base;
using Simulation.Base.Helper;
using Robotic.RoboticCommand;
using Simulation.Base.Interfaces;
using System.ComponentModel;
using System;
using System.Reflection;
using Robotic.BoardCommunication;
using Simulation.Base.SimulationSharedObjects;
using System.Threading;
using Simulation.Base.Persistence;
using System.Threading.Tasks;
using static Simulation.Base.SimulationReference;

namespace Simulation.Robotic.Modules
{
    /// <summary>
    /// Decorator that holds the wrapped IPressure in _pressure and adds simulated behaviour around
    /// many of its members. Each thermocycler array holds two entries, so every (int)thermo cast
    /// used to index them must be 0 or 1; any other value raises IndexOutOfRangeException.
    /// </summary>
    public class PressureSimulation : SimulationDecoratorBase, IPressure
    {
        /// <summary>
        /// Key-value store taken from SimulationPersistent.PersistentValues. Lid-lock states are
        /// written and read here under the section "Pressure".
        /// </summary>
        SimulationPersistent simuPersistenceValues = SimulationPersistent.PersistentValues;
        private readonly IPressure _pressure;
        private readonly ISimulationSensorsUserActions _simulationSensorsUserActions;
        private IRoboticCmdManager _cmdManager;
        /// <summary>
        /// Milliseconds waited inside the simulated lid-lock command before the electrovalve and
        /// the sensors are updated.
        /// </summary>
        private int _lidLockDelayAfterSendCdeSimu = 1000;
        /// <summary>
        /// Start time of the current simulated pressure cycle. GetCycleStates compares DateTime.Now
        /// with this time plus _pressurecycleDuration seconds.
        /// </summary>
        DateTime startCmd;

        /// <summary>
        /// Total simulated cycle length in seconds, or -1 when no cycle is being timed.
        /// SendLaunchCycle sets it, and GetCycleStates sets it back to -1 once the time has run
        /// out.
        /// </summary>
        private int _pressurecycleDuration = -1;
        /// <summary>
        /// Last activation passed to SetRegulationTank. The tank regulation queries return it in
        /// simulation.
        /// </summary>
        private bool _tankRegulationStateSet;
        /// <summary>
        /// These per-thermocycler values are filled by the setters and returned by the matching
        /// readers in simulation, indexed by (int)thermo.
        /// </summary>
        private bool[] _thermoRegulationStateSet;
        private ushort _tankPressureSet;
        private ushort[] _thermoPressureSet;
        private float[] _thermoADCSlope;
        private float[] _thermoADCOffset;
        private ushort[] _thermoDAC10V;

        public IBoardDriver PressureBoardDriver {
            get => _pressure.PressureBoardDriver;
            set => _pressure.PressureBoardDriver = value;
        }
        public IPressureCheck PressureCheck {
            get => _pressure.PressureCheck;
            set => _pressure.PressureCheck = value;
        }

        public bool IsBoardConnected { 
            get => _pressure.IsBoardConnected; 
            set => _pressure.IsBoardConnected = value;
        }

        public PressureSimulation(IPressure pressure, ISimulationSensorsUserActions simulationSensorsUserActions,
            IRoboticCmdManager cmdManager, ISimulationInvoker invoker) : base(invoker)
        {
            _pressure = pressure;
            _cmdManager = cmdManager;
            _simulationSensorsUserActions = simulationSensorsUserActions;
            // The guard lets the decorator be built with no wrapped module; in that case
            // IsModuleInSimulationMode returns false.
            if (_pressure != null)
            {
                // Hands the pressure check this object's mode test rather than the wrapped
                // module's, and points its Module back at the decorator, so checks see the
                // simulated state.
                _pressure.PressureCheck.IsParentModuleSimulated = IsModuleInSimulationMode;
                _pressure.PressureCheck.Module = this;
            }
            // Each array is sized for two thermocyclers.
            _thermoRegulationStateSet = new bool[2];
            _thermoPressureSet = new ushort[2]; 
            _thermoADCSlope = new float[2];
            _thermoADCOffset = new float[2];
            _thermoDAC10V = new ushort[2];
        }

        #region IModuleBase implementations
        /// <summary>
        /// Subscriptions are dropped silently when there is no wrapped module.
        /// NotifyFeaturesInFault below has no such guard.
        /// </summary>
        public event Action<IManagedException> ManagedExceptionOccured {
            add {
                if (_pressure != null)
                    _pressure.ManagedExceptionOccured += value;
            }
            remove {
                if (_pressure != null)
                    _pressure.ManagedExceptionOccured -= value;
            }
        }
        public event Action<IManagedException> NotifyFeaturesInFault {
            add => _pressure.NotifyFeaturesInFault += value;
            remove => _pressure.NotifyFeaturesInFault -= value;
        }
        public CommonDataEnumTypes.ModuleStatus Status => _pressure.Status;
        public bool IsReady => _pressure.IsReady;
        public bool IsStopped => _pressure.IsStopped;

        public void CheckStatus(MethodInfo methodInfo) => _pressure.CheckStatus(methodInfo);
        /// <summary>
        /// The null-conditional makes this call do nothing when _pressure is null.
        /// </summary>
        public void ChangeStatus(bool value, params object[] newStatus) => _pressure?.ChangeStatus(value, newStatus);
        #endregion

        #region IPressure implementations
        public ushort MinPressureTank => _pressure.MinPressureTank;
        public ushort MaxPressureTank => _pressure.MaxPressureTank;
        public ushort DefaultPressureTank => _pressure.DefaultPressureTank;
        public ushort MaxPressureThermocycler => _pressure.MaxPressureThermocycler;
        public ushort DefaultPressureThermocycler => _pressure.DefaultPressureThermocycler;
        public float DefaultSlopeThermocycler => _pressure.DefaultSlopeThermocycler;
        public int TC1LidLockDuration => _pressure.TC1LidLockDuration;
        public int TC2LidLockDuration => _pressure.TC2LidLockDuration;
        public int LidLockTimeoutAfterSendCde => _pressure.LidLockTimeoutAfterSendCde;
        public CommonData.Managers.XMLParser.PressureCycle Pressurecycle { 
            get => _pressure.Pressurecycle; 
            set => _pressure.Pressurecycle = value;
        }

        /// <summary>
        /// Puts the module into a starting state. The board is flagged connected only outside full
        /// simulation. Initialization then runs through SimulateMethod with three scenario
        /// branches.
        /// </summary>
        public void Initialize()
        {
            if (_pressure != null)
                IsBoardConnected = !IsModuleInSimulationMode();

            // The real initialization is passed with three scenario delegates. Normal calls
            // ChangeStatus(false, …) for every status. ModuleInError clears Initialized and sets
            // InFault. NormalButInitPressureFailed does the same after a pause and then throws.
            SimulateMethod(() => RoboticManager.Execute(() => _pressure.Initialize()),
            (Normal, () =>
            {
                // Walks every ModuleStatus value from Enum.GetValues and calls ChangeStatus(false,
                // …) once for each.
                foreach (CommonDataEnumTypes.ModuleStatus status in Enum.GetValues(typeof(CommonDataEnumTypes.ModuleStatus)))
                {
                    ChangeStatus(false, status);
                }
            }),
            (ModuleInError, () =>
            {
                ChangeStatus(false, CommonDataEnumTypes.ModuleStatus.Initialized);
                ChangeStatus(true, CommonDataEnumTypes.ModuleStatus.InFault);
            }),
            (NormalButInitPressureFailed, () =>
            {
                // Pauses 2000 ms before marking the fault and throwing PressureThresholdReached,
                // so callers see a delayed initialization failure.
                Thread.Sleep(2000);
                ChangeStatus(false, CommonDataEnumTypes.ModuleStatus.Initialized);
                ChangeStatus(true, CommonDataEnumTypes.ModuleStatus.InFault);
                throw new ManagedException(ErrorCodes.PressureThresholdReached, "Pressure initialization. The minimum operating pressure is not reached");
            }));
        }

        public void StartPressureMonitoring()
        {
             _pressure.StartPressureMonitoring();
        }
        public void StopPressureMonitoring()
        {
            _pressure.StopPressureMonitoring();
        }
        public void StartInternalTemperatureMonitoring()
        {
            _pressure.StartInternalTemperatureMonitoring();
        }
        public void StopInternalTemperatureMonitoring()
        {
            _pressure.StopInternalTemperatureMonitoring();
        }
        /// <summary>
        /// In full simulation there is no local thermo-regulation state to update, so the call
        /// simply returns.
        /// </summary>
        public void StopAnyThermoRegulations()
        {
            if (IsModuleInSimulationMode())
            {
                return;
            }

            RoboticManager.Execute(() => _pressure.StopAnyThermoRegulations());
        }
        public void StopAll()
        {
            RoboticManager.Execute(() => _pressure.StopAll());
        }
        /// <summary>
        /// Records the values before the mode check. For example, SetRegulationTank(true, 1500)
        /// followed by ReadPressureTank returns 1500f in simulation, and GetRegulationTankState
        /// returns true.
        /// </summary>
        public void SetRegulationTank(bool activation, ushort pressure)
        {
            _tankPressureSet = pressure;
            _tankRegulationStateSet = activation;
            if (IsModuleInSimulationMode())
            {
                return;
            }
            RoboticManager.Execute(() => _pressure.SetRegulationTank(activation, pressure));
        }
        public bool GetRegulationTankState()
        {
            if (IsModuleInSimulationMode())
            {
                return _tankRegulationStateSet;
            }
            // The Normal scenario answers from the recorded activation rather than from the board.
            return SimulateMethod(() => RoboticManager.Execute(() => _pressure.GetRegulationTankState()),
            (Normal, () => _tankRegulationStateSet));
        }
        public void SetParameters(ushort pressureTank, ushort pressureThermo, int timeout, ushort dragOvershoot)
        {
            if (IsModuleInSimulationMode())
            {
                return;
            }
            RoboticManager.Execute(() => _pressure.SetParameters(pressureTank, pressureThermo, timeout, dragOvershoot));
        }
        public void SetPressureLimits(ushort pressureTank, ushort pressureThermo)
        {
            if (IsModuleInSimulationMode())
            {
                return;
            }
            RoboticManager.Execute(() => _pressure.SetPressureLimits(pressureTank, pressureThermo));
        }
        /// <summary>
        /// Stored before the mode check so the three Read… calibration methods return them in
        /// simulation. Values sent through SetThermocyclerCalibrationParameters are not recorded
        /// here.
        /// </summary>
        public void SetThermocyclerCalibrationBoard(CommonDataEnumTypes.ThermoID thermo, float slopeADC, float offsetADC, ushort DAC10V)
        {
            _thermoADCSlope[(int)thermo] = slopeADC;
            _thermoADCOffset[(int)thermo] = offsetADC;
            _thermoDAC10V[(int)thermo] = DAC10V;
            if (IsModuleInSimulationMode())
            {
                return;
            }
            RoboticManager.Execute(() => _pressure.SetThermocyclerCalibrationBoard(thermo, slopeADC, offsetADC, DAC10V));
        }
        /// <summary>
        /// Has no simulation-mode check, so it always runs against the wrapped module through
        /// RoboticManager.Execute.
        /// </summary>
        public void SetThermocyclerCalibrationParameters(CommonDataEnumTypes.ThermoID thermo, float slopeADC, float offsetADC, ushort DAC10V)
        {
            RoboticManager.Execute(() => _pressure.SetThermocyclerCalibrationParameters(thermo, slopeADC, offsetADC, DAC10V));
        }
        public void GetThermocyclerCalibrationFromBoard(CommonDataEnumTypes.ThermoID thermo)
        {
            if (IsModuleInSimulationMode())
            {
                return;
            }
            RoboticManager.Execute(() => _pressure.GetThermocyclerCalibrationFromBoard(thermo));
        }
        public float ReadThermocyclerADCSlope(CommonDataEnumTypes.ThermoID thermo)
        {
            if (IsModuleInSimulationMode())
            {
                return _thermoADCSlope[(int)thermo];
            }
            return RoboticManager.Execute(() => _pressure.ReadThermocyclerADCSlope(thermo));
        }
        public float ReadThermocyclerADCOffset(CommonDataEnumTypes.ThermoID thermo)
        {
            if (IsModuleInSimulationMode())
            {
                return _thermoADCOffset[(int)thermo];
            }
            return RoboticManager.Execute(() => _pressure.ReadThermocyclerADCOffset(thermo));
        }
        public ushort ReadThermocyclerDAC10V(CommonDataEnumTypes.ThermoID thermo)
        {
            if (IsModuleInSimulationMode())
            {
                return _thermoDAC10V[(int)thermo];
            }
            return RoboticManager.Execute(() => _pressure.ReadThermocyclerDAC10V(thermo));
        }
        /// <summary>
        /// Forwards directly, with neither RoboticManager.Execute nor a simulation check.
        /// </summary>
        public (float, float, ushort) GetThermocyclerCalibrationFromParameters(CommonDataEnumTypes.ThermoID thermo)
        {
            return _pressure.GetThermocyclerCalibrationFromParameters(thermo);
        }
        public void GetPressuresInformationFromBoard()
        {
            if (IsModuleInSimulationMode())
            {
                return;
            }
            RoboticManager.Execute(() => _pressure.GetPressuresInformationFromBoard());
        }
        /// <summary>
        /// In simulation, returns the last tank setpoint converted to float.
        /// </summary>
        public float ReadPressureTank()
        {
            if (IsModuleInSimulationMode())
            {
                return _tankPressureSet;
            }
            return SimulateMethod(() => RoboticManager.Execute(() => _pressure.ReadPressureTank()),
            (Normal, () => (float)_tankPressureSet),
            (ModuleInError, () =>
            {
                // The ModuleInError scenario makes the reading drift. Random.Next(20) adds 0 to
                // 19, and the sum is stored back, so successive reads keep climbing, for example
                // from 1500 to 1512 to 1530.
                Random rnd = new Random();
                _tankPressureSet += (ushort)rnd.Next(20);
                return _tankPressureSet;
            }));
        }
        public float ReadPressureThermocycler(CommonDataEnumTypes.ThermoID thermo)
        {
            if (IsModuleInSimulationMode())
            {
                return _thermoPressureSet[(int)thermo];
            }
            return SimulateMethod(() => RoboticManager.Execute(() => _pressure.ReadPressureThermocycler(thermo)),
            (Normal, () => _thermoPressureSet[(int)thermo]),
            (ModuleInError, () =>
            {
                // Random.Next(10, 20) adds 10 to 19, since the upper bound is excluded. The raised
                // value is kept for that thermocycler, so readings rise on every call.
                Random rnd = new Random();
                _thermoPressureSet[(int)thermo] += (ushort)rnd.Next(10, 20);
                return _thermoPressureSet[(int)thermo];
            }));
        }
        /// <summary>
        /// Full simulation never reports a pressure error. The NormalButUnderShoot scenario reports
        /// one.
        /// </summary>
        public bool ReadThermoPressureError(CommonDataEnumTypes.ThermoID thermo)
        {
            if (IsModuleInSimulationMode())
            {
                return false;
            }
            return SimulateMethod(() => RoboticManager.Execute(() => _pressure.ReadThermoPressureError(thermo)),
            (Normal, () => false),
            (NormalButUnderShoot, () => true));
        }
        /// <summary>
        /// Full simulation never reports a pump timeout. The NormalButOverShoot scenario reports
        /// one.
        /// </summary>
        public bool ReadPumpOperationTimeout()
        {
            if (IsModuleInSimulationMode())
            {
                return false;
            }
            return SimulateMethod(() => RoboticManager.Execute(() => _pressure.ReadPumpOperationTimeout()),
            (Normal, () => false),
            (NormalButOverShoot, () => true));
        }
        /// <summary>
        /// Records the setpoint and activation before the mode check. ReadPressureThermocycler,
        /// ReadActivationThermocycler and IsThermoInRegulation return them in simulation.
        /// </summary>
        public void SetRegulationThermocycler(CommonDataEnumTypes.ThermoID thermo, bool activation, ushort pressure, float slope)
        {
            _thermoPressureSet[(int)thermo] = pressure;
            _thermoRegulationStateSet[(int)thermo] = activation;
            if (IsModuleInSimulationMode())
            {
                return;
            }
            RoboticManager.Execute(() => _pressure.SetRegulationThermocycler(thermo, activation, pressure, slope));
        }
        public void StopRegulationThermocycler(CommonDataEnumTypes.ThermoID thermo)
        {
            // Clears the recorded activation even when the call then goes to the wrapped module.
            _thermoRegulationStateSet[(int)thermo] = false;
            if (IsModuleInSimulationMode())
            {
                return;
            }
            RoboticManager.Execute(() => _pressure.StopRegulationThermocycler(thermo));
        }
        public void GetRegulationThermocycler(CommonDataEnumTypes.ThermoID thermo)
        {
            if (IsModuleInSimulationMode())
            {
                return;
            }
            RoboticManager.Execute(() => _pressure.GetRegulationThermocycler(thermo));
        }
        public bool ReadActivationThermocycler(CommonDataEnumTypes.ThermoID thermo)
        {
            if (IsModuleInSimulationMode())
            {
                return _thermoRegulationStateSet[(int)thermo];
            }
            return SimulateMethod(() => RoboticManager.Execute(() => _pressure.ReadActivationThermocycler(thermo)),
            (Normal, () => _thermoRegulationStateSet[(int)thermo]));
        }
        public void GetLastPressureSetPointAndSlope(CommonDataEnumTypes.ThermoID thermo, out uint setupPoint, out float slope)
        {
            // Full simulation returns the fixed values 123 and 456, whatever was set earlier.
            if (IsModuleInSimulationMode())
            {
                setupPoint = 123;
                slope = 456;
                return;
            }
            _pressure.GetLastPressureSetPointAndSlope(thermo, out setupPoint, out slope);
        }
        /// <summary>
        /// Locks or unlocks a thermocycler lid and returns the command that does it. In full
        /// simulation, or in the Normal scenario, a command runs on the command manager that waits,
        /// sets the electrovalve and then updates the simulated lid sensors. Otherwise the sensors
        /// are updated and the real module is called.
        /// </summary>
        public IRoboticCmd ThermocyclerLidLock(CommonDataEnumTypes.ThermoID thermo, bool lck, CommonDataEnumTypes.CallingMode mode)
        {
            //Sets the sensors value instead of the real ones
            void UpdateLidLockSensors()
            {
                // Locking reports the lock sensor as Locked and the unlock sensor as NotUnlocked.
                // Unlocking reports NotLocked and Unlocked.
                CommonDataEnumTypes.LidLockStatus lockSensorStatus = lck ? CommonDataEnumTypes.LidLockStatus.Locked : CommonDataEnumTypes.LidLockStatus.NotLocked;
                CommonDataEnumTypes.LidUnlockStatus unlockSensorStatus = !lck ? CommonDataEnumTypes.LidUnlockStatus.Unlocked : CommonDataEnumTypes.LidUnlockStatus.NotUnlocked;
                // Any ThermoID other than TC1 drives the lid 2 sensors.
                if (thermo == CommonDataEnumTypes.ThermoID.TC1)
                {
                    _simulationSensorsUserActions.SetLidLock1Sensors(lockSensorStatus, unlockSensorStatus);
                }
                else
                {
                    _simulationSensorsUserActions.SetLidLock2Sensors(lockSensorStatus, unlockSensorStatus);
                }
            }

            //Simulate the electrovalve action + a delay because a command ends when all axes has finished their move
            IRoboticCmd LidLockCmd()
            {
                // Runs the delay, the electrovalve change and the sensor update, in that order,
                // inside the command. In full simulation, SetEletrovalveThermocycler persists the
                // lid state.
                IRoboticCmd lidLockcmd = _cmdManager.RunCmd(() =>
                {
                    //Real module do a CanBoard cmd + read the CanBoard response (this last action waits the end of the Command) : 500 ms
                    Task.Delay(_lidLockDelayAfterSendCdeSimu).Wait();

                    SetEletrovalveThermocycler(thermo, lck);
                    UpdateLidLockSensors();
                });
                // Nonblocking hands back the running command for the caller to wait on. Every
                // other mode waits with timeout -1 and the throw flag set to true.
                if (mode == CommonDataEnumTypes.CallingMode.Nonblocking)
                {
                    return lidLockcmd;
                }
                else
                {
                    lidLockcmd = _cmdManager.WaitEndCmd(lidLockcmd, -1, true);
                    return lidLockcmd;
                }
            }

            if (IsModuleInSimulationMode())
            {
                return LidLockCmd();
            }
            // Outside full simulation, the real delegate first sets the simulated sensors and then
            // issues the real lid-lock command. Scenario delegates cover Normal and
            // CloseOpenLid_Should_Fail.
            return SimulateMethod(
                () => { UpdateLidLockSensors(); return _pressure.ThermocyclerLidLock(thermo, lck, mode); },
                (Normal, () => LidLockCmd()),
                (CloseOpenLid_Should_Fail, () =>
                {
                    //no additional delay from the real module : just the delay of the simulated electrovalve
                    IRoboticCmd lidLockcmd = _cmdManager.RunCmd(() =>
                    {
                        // The failure is raised inside the command after 1000 ms, so it comes out
                        // through the command rather than from this call.
                        Thread.Sleep(1000);
                        throw new ManagedException("Simulated error");
                    });
                    // Only Blocking waits here, while LidLockCmd waits for every mode other than
                    // Nonblocking.
                    if (mode == CommonDataEnumTypes.CallingMode.Blocking)
                    {
                        lidLockcmd = _cmdManager.WaitEndCmd(lidLockcmd, -1, true);
                    }
                    return lidLockcmd;
                }
                ));
        }
        public void SetEletrovalveThermocycler(CommonDataEnumTypes.ThermoID thermo, bool lck)
        {
            // The key is built from the enum name, for example TC1 gives "LidLockThermocyclerTC1".
            // GetElectrovalveThermocycler reads back the same key.
            void SaveLidStatus() { simuPersistenceValues.SetValue("Pressure", $"LidLockThermocycler{thermo}", lck); }

            if (IsModuleInSimulationMode())
            {
                SaveLidStatus();
                return;
            }
            // Normal persists the lid state. CloseOpenLid_Should_Fail throws TC1LidLockError for
            // TC1 and TC2LidLockError for any other thermocycler.
            SimulateMethod(() => RoboticManager.Execute(() => _pressure.SetEletrovalveThermocycler(thermo, lck)), 
                (Normal, () => SaveLidStatus()),
                (CloseOpenLid_Should_Fail, () => throw new ManagedException(thermo == CommonDataEnumTypes.ThermoID.TC1 ? ErrorCodes.TC1LidLockError : ErrorCodes.TC2LidLockError)));
        }
        public bool? GetElectrovalveThermocycler(CommonDataEnumTypes.ThermoID thermo)
        {
            if (IsModuleInSimulationMode())
            {
                // Returns false when no state has been saved for this thermocycler.
                return simuPersistenceValues.GetValue("Pressure", $"LidLockThermocycler{thermo}", false);
            }
            return SimulateMethod(() => RoboticManager.Execute(() => _pressure.GetElectrovalveThermocycler(thermo)),
            (Normal, () => simuPersistenceValues.GetValue<bool>("Pressure", $"LidLockThermocycler{thermo}", false)),
            (CloseOpenLid_Should_Fail, () => default(bool?)));
        }
        public void LaunchCycle(CommonDataEnumTypes.ThermoID thermo, byte nbit, byte idsc, byte idec, byte idsb, byte ideb, bool activation)
        {
            if (IsModuleInSimulationMode())
            {
                return;
            }
            // Calls the wrapped module directly, without RoboticManager.Execute.
            _pressure.LaunchCycle(thermo, nbit, idsc, idec, idsb, ideb, activation);
        }
        /// <summary>
        /// Records the activation and starts or cancels the simulated cycle timer before the mode
        /// check, so GetCycleStates can report progress in simulation.
        /// </summary>
        public void SendLaunchCycle(CommonDataEnumTypes.ThermoID thermo, bool activation)
        {
            _thermoRegulationStateSet[(int)thermo] = activation;
            if (activation)
            {
                // The timer starts only when none is running. A second activation while a cycle is
                // timed, even for the other thermocycler, does not restart it, because both share
                // one timer.
                if (_pressurecycleDuration < 0)
                {
                    // Sums the step durations. For example, steps of 30 and 45 give 75, so
                    // GetCycleStates reports the end 75 s after startCmd. If Pressurecycle is
                    // null, the duration stays -1 while startCmd is still set.
                    ComputePressurecycleDuration();
                    startCmd = DateTime.Now;
                }
            }
            else
            {
                // Deactivation cancels the timer, so the next activation computes a fresh
                // duration.
                _pressurecycleDuration = -1;
            }

            if (IsModuleInSimulationMode())
            {
                return;
            }
            RoboticManager.Execute(() => _pressure.SendLaunchCycle(thermo, activation));
        }
        public void SetCycleStep(CommonDataEnumTypes.ThermoID thermo, byte cycleStep, ushort duration, ushort pressure, float slope)
        {
            if (IsModuleInSimulationMode())
            {
                return;
            }
            RoboticManager.Execute(() => _pressure.SetCycleStep(thermo, cycleStep, duration, pressure, slope));
        }
        public void SendCycleSteps(CommonDataEnumTypes.ThermoID thermo)
        {
            if (IsModuleInSimulationMode())
            {
                return;
            }
            RoboticManager.Execute(() => _pressure.SendCycleSteps(thermo));
        }
        public (bool, bool, byte) GetCycleStates(CommonDataEnumTypes.ThermoID thermo)
        {
            if (IsModuleInSimulationMode())
            {
                // The thermo argument is not used here, because one shared timer serves both
                // thermocyclers. When the time has run out, the duration is set back to -1 so that
                // a new activation starts a new timer.
                if (DateTime.Now >= startCmd.AddSeconds(_pressurecycleDuration))
                {
                    _pressurecycleDuration = -1;

                    // endCycle Flag, bValidity Flag, current step index
                    return (true, false, 0);
                }
                else
                {
                    return (false, false, 0);
                }
                
            }
            // Normal uses the same timer logic. NormalButUnderShoot reports the validity flag set,
            // with step index 5.
            return SimulateMethod<(bool, bool, byte)>(() => RoboticManager.Execute(() => _pressure.GetCycleStates(thermo)),
            (Normal, () => {
                if (DateTime.Now >= startCmd.AddSeconds(_pressurecycleDuration))
                {
                    _pressurecycleDuration = -1;

                    // endCycle Flag, bValidity Flag, current step index
                    return (true, false, 0);
                }
                else
                {
                    return (false, false, 0);
                }
                
            }),
            (NormalButUnderShoot, () => (false, true, 5)));
        }
        public void SetPWM(byte pwmValue)
        {
            if (IsModuleInSimulationMode())
            {
                return;
            }
            RoboticManager.Execute(() => _pressure.SetPWM(pwmValue));
        }
        public void SetGeneralFanActivation(bool activation)
        {
            if (IsModuleInSimulationMode())
            {
                return;
            }
            RoboticManager.Execute(() => _pressure.SetGeneralFanActivation(activation));
        }
        public event PropertyChangedEventHandler PropertyChanged {
            add => _pressure.PropertyChanged += value;
            remove => _pressure.PropertyChanged -= value;
        }
        /// <summary>
        /// Adds up Duration over Pressurecycle.StepsList. An empty list gives 0, so the cycle reads
        /// as finished on the first GetCycleStates. A null Pressurecycle leaves the value
        /// unchanged.
        /// </summary>
        private void ComputePressurecycleDuration()
        {
            if (Pressurecycle == null)
                return;
            _pressurecycleDuration = 0;
            foreach (var cycle in Pressurecycle.StepsList)
            {
                _pressurecycleDuration += cycle.Duration;
            }
        }
        #endregion
        #region IModuleBase implementations   
        public void SetFeaturesInFault(IManagedException reason)
        {
            _pressure.SetFeaturesInFault(reason);
        }
        /// <summary>
        /// In simulation this returns the activation recorded by SetRegulationTank, the same value
        /// as GetRegulationTankState.
        /// </summary>
        public bool IsTankInPressureRegulation()
        {
            if (IsModuleInSimulationMode())
            {
                return _tankRegulationStateSet;
            }
            return SimulateMethod(() => RoboticManager.Execute(() => _pressure.IsTankInPressureRegulation()),
            (Normal, () => _tankRegulationStateSet));
        }
        /// <summary>
        /// Both full simulation and the Normal scenario report the tank as regulated.
        /// </summary>
        public bool IsTankInPressureRegulationRegulated()
        {
            if (IsModuleInSimulationMode())
            {
                return true;
            }
            return SimulateMethod(() => RoboticManager.Execute(() => _pressure.IsTankInPressureRegulationRegulated()),
            (Normal, () => true));
        }
        public bool IsThermoInRegulation(CommonDataEnumTypes.ThermoID thermo)
        {
            if (IsModuleInSimulationMode())
            {
                return _thermoRegulationStateSet[(int)thermo];
            }
            return SimulateMethod(() => RoboticManager.Execute(() => _pressure.IsThermoInRegulation(thermo)),
            (Normal, () => _thermoRegulationStateSet[(int)thermo]));
        }
        /// <summary>
        /// There is no full-simulation check here. Only the NormalButWarmer scenario has a
        /// delegate, and it reports the thermocycler as not regulated.
        /// </summary>
        public bool IsThermoInRegulationRegulated(CommonDataEnumTypes.ThermoID thermo)
        {
            return SimulateMethod(() => RoboticManager.Execute(() => _pressure.IsThermoInRegulationRegulated(thermo)),
            (NormalButWarmer, () => false));
        }
        /// <summary>
        /// Waiting is forwarded to the wrapped module through RoboticManager.Execute, with no
        /// simulated handling.
        /// </summary>
        public IRoboticCmd WaitEndCmd(IRoboticCmd cmd, int timeout, bool throwException = false)
        {
            return RoboticManager.Execute(() => _pressure.WaitEndCmd(cmd, timeout, throwException));
        }

        /// <summary>
        /// These members forward straight to the wrapped module, with no mode check or
        /// RoboticManager.Execute.
        /// </summary>
        public void GetInOutTemperaturesFromBoard()
        {
            _pressure.GetInOutTemperaturesFromBoard();
        }
        public float ReadInternalTemperature()
        {
            return _pressure.ReadInternalTemperature();
        }
        public void LoadParameters()
        {
            _pressure.LoadParameters();
        }
        public (float MinPressure, float MaxPressure) GetPressureRange()
        {
            return _pressure.GetPressureRange();
        }
        #endregion
        /// <summary>
        /// The mode flag comes from SimulateMethod itself. The default delegate yields false and
        /// the Normal delegate yields true.
        /// </summary>
        public bool PressureModule_Simulation()
        {
            return SimulateMethod(() => false,
                (Normal, () => true));
        }

        /// <summary>
        /// Short-circuits to false when there is no wrapped module, without consulting
        /// PressureModule_Simulation.
        /// </summary>
        private bool IsModuleInSimulationMode()
        {
            return _pressure != null && PressureModule_Simulation();
        }
    }
}
