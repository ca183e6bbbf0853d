/*
 * Wraps a real input/output sensor object and lets a simulation replace its readings. Each sensor
 * property returns the user-action value when the matching module delegate reports simulation, or
 * when the last read was substituted; otherwise it forwards to the wrapped object. The three Read
 * methods clear their flag, then hand SimulateMethod the real read together with a substitute that
 * sets the flag and one that throws ManagedException. Internal temperature is either read through
 * RoboticManager or generated around two thresholds that LoadParameters can replace. Board
 * drivers, solenoid valves, the door unlock and the disabled thermocycler pass straight through.
 */
using CommonData;
using CommonException;
using Parameters.Interface;
using Robotic;
using Robotic.BoardCommunication;
using Robotic.InputOutputSensors;
using Simulation.Base;
using Simulation.Base.Helper;
using Simulation.Base.Interfaces;
using Simulation.Base.SimulationSharedObjects;
using System;

namespace Simulation.Robotic.Modules
{
    /// <inheritdoc/>
    public class InputOutputSensorsSimulation : SimulationDecoratorBase, IInputOutputSensors
    {
        /// <summary>
        /// The wrapped sensor object; every member that is not substituted forwards here, and the
        /// module-simulation delegates are stored on it rather than in this class.
        /// </summary>
        private readonly IInputOutputSensors _inputOutputSensors;
        private readonly ISimulationSensorsUserActions _simulationSensorsUserActions;
        private readonly IParametersManager _parametersManager;

        /// <summary>
        /// Set only by the Success_1st_try substitute of ReadInsertAreaAndDoorSensors and cleared
        /// whenever its real-read action runs; while true, UnlockedDoorSensor comes from the
        /// user-action source even if the door module delegate returns false.
        /// </summary>
        private bool _isDoorSensorSimulated;
        /// <summary>
        /// Same rule for ClosedLid1Sensor and ClosedLid2Sensor, driven by ReadLidSensors; this
        /// single flag covers both lids.
        /// </summary>
        private bool _areLidSensorsSimulated;
        /// <summary>
        /// Driven by ReadThermoSensors whatever thermocycler is passed, so one substituted read
        /// switches the locked and unlocked readings of both lids to the user-action source.
        /// </summary>
        private bool _areLidLockSensorsSimulated;
        /// <summary>
        /// Defaults used for simulated temperatures until LoadParameters reads configured values;
        /// with 27 and 35 the three simulated ranges are 24.0 to 25.9, 27.5 to 29.4 and 35.5 to
        /// 37.4.
        /// </summary>
        private float _internalTemperatureWarning = 27.0f;
        private float _internalTemperatureMax = 35.0f;

        /// <summary>
        /// The normal constructor
        /// </summary>
        /// <param name="invoker">The invoker</param>
        /// <param name="inputOutputSensors">The object to be simulated</param>
        public InputOutputSensorsSimulation(ISimulationInvoker invoker, IInputOutputSensors inputOutputSensors, ISimulationSensorsUserActions simulationSensorsUserActions, IParametersManager parametersManager)
            : base(invoker)
        {
            // Stored as given; only the Func getters below handle a null wrapped object, by
            // returning a delegate that reports false.
            _inputOutputSensors = inputOutputSensors;
            _simulationSensorsUserActions = simulationSensorsUserActions;
            _parametersManager = parametersManager;
        }

        /// <summary>
        /// Default destructor
        /// </summary>
        ~InputOutputSensorsSimulation()
        {
        }

        /// <inheritdoc/>
        public IBoardDriver LoadingPressureBoardDriver { get => _inputOutputSensors.LoadingPressureBoardDriver; set => _inputOutputSensors.LoadingPressureBoardDriver = value; }
        /// <inheritdoc/>
        public IBoardDriver RobotBoardDriver { get => _inputOutputSensors.RobotBoardDriver; set => _inputOutputSensors.RobotBoardDriver = value; }
        /// <inheritdoc/>
        public IBoardDriver TC1BoardDriver { get => _inputOutputSensors.TC1BoardDriver; set => _inputOutputSensors.TC1BoardDriver = value; }
        /// <inheritdoc/>
        public IBoardDriver TC2BoardDriver { get => _inputOutputSensors.TC2BoardDriver; set => _inputOutputSensors.TC2BoardDriver = value; }

        /// <inheritdoc/>
        public bool ExternalSensor => IsLoadingModuleSimulated() ? _simulationSensorsUserActions.ExternalSensor : _inputOutputSensors.ExternalSensor;
        /// <inheritdoc/>
        public bool FlapSensor => IsLoadingModuleSimulated() ? _simulationSensorsUserActions.FlapSensor : _inputOutputSensors.FlapSensor;
        /// <inheritdoc/>
        public bool InternalSensor => IsLoadingModuleSimulated() ? _simulationSensorsUserActions.InternalSensor : _inputOutputSensors.InternalSensor;

        /// <inheritdoc/>
        public CommonDataEnumTypes.LidStatus ClosedLid1Sensor => (IsRobotModuleSimulated() || _areLidSensorsSimulated) ? _simulationSensorsUserActions.ClosedLid1Sensor : _inputOutputSensors.ClosedLid1Sensor;
        /// <inheritdoc/>
        public CommonDataEnumTypes.LidStatus ClosedLid2Sensor => (IsRobotModuleSimulated() || _areLidSensorsSimulated) ? _simulationSensorsUserActions.ClosedLid2Sensor : _inputOutputSensors.ClosedLid2Sensor;
        /// <inheritdoc/>
        public CommonDataEnumTypes.LidLockStatus LockedLid1Sensor => (IsTC1ModuleSimulated() || _areLidLockSensorsSimulated) ? _simulationSensorsUserActions.LockedLid1Sensor : _inputOutputSensors.LockedLid1Sensor;
        /// <inheritdoc/>
        public CommonDataEnumTypes.LidLockStatus LockedLid2Sensor => (IsTC2ModuleSimulated() || _areLidLockSensorsSimulated) ? _simulationSensorsUserActions.LockedLid2Sensor : _inputOutputSensors.LockedLid2Sensor;
        /// <inheritdoc/>
        public CommonDataEnumTypes.LidUnlockStatus UnlockedLid1Sensor => (IsTC1ModuleSimulated() || _areLidLockSensorsSimulated) ? _simulationSensorsUserActions.UnlockedLid1Sensor : _inputOutputSensors.UnlockedLid1Sensor;
        /// <inheritdoc/>
        public CommonDataEnumTypes.LidUnlockStatus UnlockedLid2Sensor => (IsTC2ModuleSimulated() || _areLidLockSensorsSimulated) ? _simulationSensorsUserActions.UnlockedLid2Sensor : _inputOutputSensors.UnlockedLid2Sensor;

        /// <inheritdoc/>
        public CommonDataEnumTypes.DoorStatus UnlockedDoorSensor => (IsDoorModuleSimulated() || _isDoorSensorSimulated) ? _simulationSensorsUserActions.UnlockedDoorSensor : _inputOutputSensors.UnlockedDoorSensor;

        /// <inheritdoc/>
        public void ReadInsertAreaAndDoorSensors(bool force = false)
        {
            // SimulateMethod receives the real-read action plus two reference/substitute pairs:
            // the Success_1st_try substitute only marks the door reading as simulated, and the
            // Error_2nd_try substitute throws a ManagedException.
            SimulateMethod(
               () =>
               {
                   // Cleared before the real read so that an earlier substituted read stops
                   // overriding UnlockedDoorSensor once the hardware is read again.
                   _isDoorSensorSimulated = false;
                   _inputOutputSensors.ReadInsertAreaAndDoorSensors(force);
               },
               SimulationReference.Success_1st_try, () => { _isDoorSensorSimulated = true; },
               SimulationReference.Error_2nd_try, () => throw new ManagedException("ReadInsertAreaSensors simulation error")
               );
        }

        /// <inheritdoc/>
        public void ReadLidSensors()
        {
            SimulateMethod(
               () =>
               {
                   // Same pattern as the door read: clearing here hands ClosedLid1Sensor and
                   // ClosedLid2Sensor back to the wrapped object unless the robot module delegate
                   // reports simulation.
                   _areLidSensorsSimulated = false;
                   _inputOutputSensors.ReadLidSensors();
               },
               SimulationReference.Success_1st_try, () => { _areLidSensorsSimulated = true; },
               SimulationReference.Error_2nd_try, () => throw new ManagedException("ReadInsertAreaSensors simulation error")
               );
        }

        /// <inheritdoc/>
        public void ReadThermoSensors(CommonDataEnumTypes.ThermoID thermo)
        {
            SimulateMethod(
               () =>
               {
                   // Clearing here hands the lock and unlock readings back to the wrapped object,
                   // except for a lid whose TC1 or TC2 delegate still reports simulation.
                   _areLidLockSensorsSimulated = false;
                   _inputOutputSensors.ReadThermoSensors(thermo);
               },
               SimulationReference.Success_1st_try, () => { _areLidLockSensorsSimulated = true; },
               SimulationReference.Error_2nd_try, () => throw new ManagedException("ReadInsertAreaSensors simulation error")
               );
        }

        /// <inheritdoc/>
        public void UnlockedDoor(int delay)
        {
            _inputOutputSensors.UnlockedDoor(delay);
        }

        /// <inheritdoc/>
        public bool IsSolenoidValveActive(SolenoidValves SV)
        {
            return _inputOutputSensors.IsSolenoidValveActive(SV);
        }

        /// <inheritdoc/>
        public void SetSolenoidValveOutput(SolenoidValves SV, bool setActive)
        {
            _inputOutputSensors.SetSolenoidValveOutput(SV, setActive);
        }

        /// <inheritdoc/>
        public Func<bool> IsLoadingModuleSimulated
        {
            // With no wrapped object the getter returns a new delegate that always returns false,
            // so the result can be invoked without a null check; the setter stores the delegate on
            // the wrapped object.
            get => _inputOutputSensors != null ? _inputOutputSensors.IsLoadingModuleSimulated : new Func<bool>(() => false);
            set => _inputOutputSensors.IsLoadingModuleSimulated = value;
        }

        /// <inheritdoc/>
        public Func<bool> IsRobotModuleSimulated
        {
            // Same null fallback as IsLoadingModuleSimulated.
            get => _inputOutputSensors != null ? _inputOutputSensors.IsRobotModuleSimulated : new Func<bool>(() => false);
            set => _inputOutputSensors.IsRobotModuleSimulated = value;
        }

        /// <inheritdoc/>
        public Func<bool> IsTC1ModuleSimulated
        {
            get => _inputOutputSensors != null ? _inputOutputSensors.IsTC1ModuleSimulated : new Func<bool>(() => false);
            set => _inputOutputSensors.IsTC1ModuleSimulated = value;
        }

        /// <inheritdoc/>
        public Func<bool> IsTC2ModuleSimulated
        {
            get => _inputOutputSensors != null ? _inputOutputSensors.IsTC2ModuleSimulated : new Func<bool>(() => false);
            set => _inputOutputSensors.IsTC2ModuleSimulated = value;
        }

        /// <inheritdoc/>
        public Func<bool> IsDoorModuleSimulated
        {
            get => _inputOutputSensors != null ? _inputOutputSensors.IsDoorModuleSimulated : new Func<bool>(() => false);
            set => _inputOutputSensors.IsDoorModuleSimulated = value;
        }

        /// <inheritdoc/>
        public CommonDataEnumTypes.ThermoID? DisabledThermocycler { get => _inputOutputSensors.DisabledThermocycler; set => _inputOutputSensors.DisabledThermocycler = value; }

        /// <inheritdoc/>
        public void GetInOutTemperaturesFromBoard()
        {
            // Board temperatures are not fetched while the loading module delegate reports
            // simulation; the method then returns with no other effect.
            if (IsLoadingModuleSimulated() is true) return;
            _inputOutputSensors.GetInOutTemperaturesFromBoard();
        }

        /// <inheritdoc/>
        public float ReadInternalTemperature()
        {
            // The real path runs the read through RoboticManager.Execute. Each substitute creates
            // a new Random and adds Next(20)/10, an offset of 0.0 to 1.9 in steps of 0.1. With
            // warning 27 and maximum 35: Temperature_Warning yields 24.0 to 25.9, just under the
            // warning; Temperature_Max_1st yields 27.5 to 29.4, based on the warning rather than
            // the maximum; Temperature_Max_2nd yields 35.5 to 37.4.
            return SimulateMethod(
               () => RoboticManager.Execute(() => _inputOutputSensors.ReadInternalTemperature()),
               SimulationReference.Temperature_Warning, () => { var rnd = new Random(); return _internalTemperatureWarning - 3.0f + rnd.Next(20) / 10.0f; },
               SimulationReference.Temperature_Max_1st, () => { var rnd = new Random(); return _internalTemperatureWarning + 0.5f + rnd.Next(20) / 10.0f; },
               SimulationReference.Temperature_Max_2nd, () => { var rnd = new Random(); return _internalTemperatureMax + 0.5f + rnd.Next(20) / 10.0f; }
               );
        }

        /// <inheritdoc/>
        public void LoadParameters()
        {
            // The wrapped object loads its own parameters first, independent of the threshold
            // handling below.
            _inputOutputSensors.LoadParameters();

            // Without a parameters manager the thresholds keep their defaults of 27 and 35.
            if (_parametersManager != null)
            {
                // Read as single-precision values; they only replace the thresholds used by
                // ReadInternalTemperature substitutes and are not passed to the wrapped object.
                _internalTemperatureWarning = _parametersManager.GetParameter("Temperature.InternalTemperatureWarning").GetValue().GetSingle();
                _internalTemperatureMax = _parametersManager.GetParameter("Temperature.InternalTemperatureMax").GetValue().GetSingle();
            }
        }
    }
}
