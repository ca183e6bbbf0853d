/*
 * Decorates an IDoor so the door is driven either by the real module or by a shared
 * ISimulationSensorsUserActions object. The choice is held in _isSimulated, and only
 * DoorModule_Simulation updates it. The constructor hands that method to the input/output sensors
 * module as its IsDoorModuleSimulated callback, so the flag is refreshed whenever that callback
 * runs and stays false until then. While simulated, DoorStatus, IsOpened and Open read or write
 * UnlockedDoorSensor instead of touching the door; the remaining members forward to the wrapped
 * door.
 */
using System;
using CommonData.Data;
using CommonDataEnumTypes;
using CommonException;
using Robotic.Door;
using Simulation.Base;
using Simulation.Base.Interfaces;
using Simulation.Base.SimulationSharedObjects;
using Robotic.InputOutputSensors;

namespace Simulation.Robotic.Modules
{
    public class DoorSimulation : SimulationDecoratorBase, IDoor
    {
        private readonly IDoor _door;
        private readonly IInputOutputSensors _inputOutputSensors;
        private readonly ISimulationSensorsUserActions _simulationSensorsUserActions;
        /// <summary>
        /// False until DoorModule_Simulation first runs, so the real door is used by default.
        /// </summary>
        private bool _isSimulated;
        public DoorSimulation(IDoor door, IInputOutputSensors inputOutputSensors,
            ISimulationSensorsUserActions simulationSensorsUserActions, ISimulationInvoker invoker) : base(invoker)
        {
            _door = door;
            _inputOutputSensors = inputOutputSensors;
            _simulationSensorsUserActions = simulationSensorsUserActions;
            // Without a sensors module the callback is never registered, so nothing in this class
            // sets _isSimulated unless DoorModule_Simulation is called directly.
            if (_inputOutputSensors != null)
            {
                _inputOutputSensors.IsDoorModuleSimulated = DoorModule_Simulation;
            }
        }


        public event Action<IManagedException> ManagedExceptionOccured
        {
            add
            {
                // A null wrapped door makes subscription a silent no-op; DoorStatusChanged below
                // has no such check.
                if (_door != null) _door.ManagedExceptionOccured += value;
            }
            remove
            {
                if (_door != null) _door.ManagedExceptionOccured -= value;
            }
        }

        public DoorStatus DoorStatus
        {
            get 
            {
                if (!_isSimulated)
                {
                    return _door.DoorStatus;
                }
                else
                {
                    return _simulationSensorsUserActions.UnlockedDoorSensor;
                }
            }
        }

        public bool IsOpened
        {
            get 
            {
                if (!_isSimulated)
                {
                    return _door.IsOpened;
                }
                else
                {
                    return _simulationSensorsUserActions.UnlockedDoorSensor == DoorStatus.Unlocked;
                }
            }
        }

        public event Action<DoorStatus> DoorStatusChanged
        {
            add
            {
                _door.DoorStatusChanged += value;
            }
            remove
            {
                _door.DoorStatusChanged -= value;
            }
        }

        public void Open()
        {
            if (_isSimulated)
            {
                // Opening in simulation only sets the shared sensor value, which IsOpened then
                // reports as true.
                _simulationSensorsUserActions.UnlockedDoorSensor = DoorStatus.Unlocked;
            }
            else
            {
                _door.Open();
            }
            
        }

        public void LoadParameters()
        {
            _door.LoadParameters();
        }

        public void StartMonitoring()
        {
            _door.StartMonitoring();
        }

        public void StopMonitoring()
        {
            _door.StopMonitoring();
        }

        public bool DoorModule_Simulation()
        {
            // Both branches assign the flag and return the assigned value, so one call both
            // records and reports the current mode.
            return SimulateMethod(() => _isSimulated = false, (SimulationReference.SimulationON, () => _isSimulated = true));
        }

    }
}
