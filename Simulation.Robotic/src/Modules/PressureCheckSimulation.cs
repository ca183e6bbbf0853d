/*
 * Wraps a pressure check so robot code can run with or without real hardware. The module, the
 * parent-simulation flag, the temperature event and the force flag are forwarded to the inner
 * check. Each simulated check first tests the parent flag, then goes through SimulateMethod, where
 * the default runs the inner check, Reference0 forces success and Reference1 forces a failure.
 * Pump-time and internal-temperature checks and parameter loading always reach the inner check.
 */
using CommonException;
using CommonException.Data;
using Simulation.Base;
using Simulation.Base.Interfaces;
using Robotic;
using Robotic.Pressure;
using Robotic.RoboticCommand;
using System;

namespace Simulation.Robotic.Modules
{
    /// <summary>
    /// Decorator over a real pressure check; a simulated parent module short-circuits every check,
    /// otherwise the invoker's reference picks real, forced-success or forced-failure behaviour.
    /// </summary>
    public class PressureCheckSimulation : SimulationDecoratorBase, IPressureCheck, ISubModule
    {
        /// <summary>
        /// Target of every non-simulated call; the constructor stores it without a null check, so
        /// only the members that test for null tolerate its absence.
        /// </summary>
        private readonly IPressureCheck _pressureCheck;
        private readonly IRoboticCmdManager _cmdManager;
        public IPressureCheck PressureCheck => _pressureCheck;

        public IModuleBase Module
        {
            get
            {
                return _pressureCheck.Module;
            }
            set
            {
                _pressureCheck.Module = value;
            }
        }

        public Func<bool> IsParentModuleSimulated
        {
            get
            {
                // Tolerates a null inner check by reporting a non-simulated parent; the setter has
                // no such guard.
                if (_pressureCheck != null)
                    return _pressureCheck.IsParentModuleSimulated;
                else return () => false;
            }
            set
            {
                _pressureCheck.IsParentModuleSimulated = value;
            }
        }

        private static ErrorCodes? internalTemperatureLastErrorCode;

        /// <summary>
        /// Handlers are attached straight to the inner check's event, and with no inner check both
        /// add and remove are silently dropped.
        /// </summary>
        public event Action<ErrorCodes?> InternalTemperatureStatusChanged
        {
            add
            {
                if(_pressureCheck != null)
                    _pressureCheck.InternalTemperatureStatusChanged += value;
            }
            remove
            {
                if (_pressureCheck != null)
                    _pressureCheck.InternalTemperatureStatusChanged -= value;
            }
        }

        public bool ForceInvokeInternalTemperatureStatusChange
        {
            get
            {
                // A missing inner check reads as false instead of throwing.
                if (_pressureCheck != null)
                    return _pressureCheck.ForceInvokeInternalTemperatureStatusChange;
                return false;
            }
            set
            {
                _pressureCheck.ForceInvokeInternalTemperatureStatusChange = value;
            }
        }

        public PressureCheckSimulation(IPressureCheck pressureCheck, 
            IRoboticCmdManager cmdManager, ISimulationInvoker invoker)
            : base(invoker)
        {
            _pressureCheck = pressureCheck;
            _cmdManager = cmdManager;
        }

        /// <summary>
        /// Loading parameters is never simulated, even when the parent module or a reference is.
        /// </summary>
        public void LoadParameters()
        {
            _pressureCheck.LoadParameters();
        }

        /// <summary>
        /// Reference1 signals failure by throwing ManagedException with PressureThresholdReached
        /// rather than returning false, so callers must handle an exception, not a false result.
        /// </summary>
        public bool CheckAndWaitTankPressureToReach(float minPressureToReach, int timeOut_ms)
        {
            // A simulated parent module takes precedence over any reference and always reports
            // success.
            if (IsParentModuleSimulated())
                return true;
            else
                return SimulateMethod(() => _pressureCheck.CheckAndWaitTankPressureToReach(minPressureToReach, timeOut_ms),
                (SimulationReference.Reference0, () => true),
                (SimulationReference.Reference1,
                () => throw new ManagedException(ErrorCodes.PressureThresholdReached,
                                        "Pressure initialization. The minimum operating pressure is not reached")));
        }

        /// <summary>
        /// Reference0 skips the calibration check entirely, Reference1 throws
        /// TC1PressureValvesNotCalibrated, and the default runs the real check.
        /// </summary>
        public void CheckThermocyclersCalibrationMatchesParameters()
        {
            if(IsParentModuleSimulated())
            {
                return;
            }
            SimulateMethod(() => _pressureCheck.CheckThermocyclersCalibrationMatchesParameters(),
               (SimulationReference.Reference0, () => { }),
               (SimulationReference.Reference1, () => throw new ManagedException(ErrorCodes.TC1PressureValvesNotCalibrated,
                                       "Pressure valves not calibrated")));
        }

        public bool CheckTankPressureIsAboveThreshold(float threshold, bool throwException)
        {
            // With a simulated parent the result echoes throwException rather than a real
            // comparison, so callers asking for exceptions get true and others get false.
            if (IsParentModuleSimulated())
            {
                return throwException;
            }
            // Reference1 calls the real check with an infinite threshold and throwException set,
            // so any finite pressure reading falls below it and the failure comes from the inner
            // check itself; the default and Reference1 paths both run inside
            // RoboticManager.Execute, while Reference0 returns true without touching hardware.
            return SimulateMethod(() => RoboticManager.Execute<bool>(() => _pressureCheck.CheckTankPressureIsAboveThreshold(threshold, throwException)),
               (SimulationReference.Reference0, () => true),
               (SimulationReference.Reference1, () => RoboticManager.Execute<bool>(() => _pressureCheck.CheckTankPressureIsAboveThreshold(float.PositiveInfinity, true))));
        }

        /// <summary>
        /// These calls are never simulated and always reach the inner check.
        /// </summary>
        public void CheckPumpOperationTime()
        {
            RoboticManager.Execute(() => _pressureCheck.CheckPumpOperationTime());
        }

        public void CheckInternalTemperature()
        {
            // Unlike CheckPumpOperationTime, this passthrough is not wrapped in
            // RoboticManager.Execute.
            _pressureCheck.CheckInternalTemperature();
        }
    }
}
