using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CommonData.Interfaces;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using Parameters.Interface;
using Robotic.InputOutputSensors;

namespace Robotic.Door
{
    /// <summary>
    /// Class used to manage the door
    /// </summary>
    public class Door : IDoor
    {
        private readonly IInputOutputSensors _inputOutputSensors;
        private readonly IParametersManager _parametersManager;
        private Task _monitoringDoorTask;
        private CancellationTokenSource _monitoringDoorToken;
        /// <summary>
        /// This stays at 0 until LoadParameters has run, so Open called earlier passes a zero
        /// delay.
        /// </summary>
        private int _delay;

        /// <summary>
        /// Event to notify the door status. This event is optional
        /// But used to manage the click button during the normalization.
        /// In case of QX700 we need to prevent the door opening.
        /// This is a specific rule which are not shared by the others module.
        /// </summary>
        public event Action<DoorStatus> DoorStatusChanged;
        public event Action<IManagedException> ManagedExceptionOccured;

        /// <summary>
        /// Constructor
        /// </summary>
        public Door(IInputOutputSensors inputOutputSensors, IParametersManager parametersManager)
        {
            _inputOutputSensors = inputOutputSensors;
            _parametersManager = parametersManager;
            _monitoringDoorTask = null;
        }

        /// <summary>
        /// Read the door status from the sensor
        /// </summary>
        public DoorStatus DoorStatus => _inputOutputSensors.UnlockedDoorSensor;

        /// <summary>
        /// Method used to get the statusoff the door.
        /// Contrary to what the name suggests, this method does not perform an action on the door
        /// </summary>
        public bool IsOpened => _inputOutputSensors.UnlockedDoorSensor == DoorStatus.Unlocked;

        #region Monitoring
        /// <summary>
        /// Start the monitoring of the door sensor
        /// </summary>
        public void StartMonitoring()
        {
            // Only one monitoring task may run; a second start is ignored and logged.
            if (_monitoringDoorTask == null)
            {
                Trace.TraceInformation($"{GetType().Name} - StartMonitoring");
                _monitoringDoorToken = new CancellationTokenSource();

                // The continuation runs only when the loop faults; a normal cancellation exits
                // without notifying.
                _monitoringDoorTask = Task.Run(() => { DoorMonitoring(); }, _monitoringDoorToken.Token)
                    .ContinueWith(t =>
                        {
                            Trace.TraceWarning(t.Exception?.Message + ": Door monitoring stopped");
                            NotifyException(t.Exception?.GetBaseException());
                            // Clearing the task reference here allows StartMonitoring to be called
                            // again after a fault.
                            StopMonitoring();
                        },
                        TaskContinuationOptions.OnlyOnFaulted);
            }
            else
            {
                Trace.TraceWarning("Trying to start Door monitoring when module task is already started!");
            }
        }

        /// <summary>
        /// Method called to stop task
        /// </summary>
        public void StopMonitoring()
        {
            try
            {
                _monitoringDoorToken?.Cancel();
                // The wait is longer than one one-second polling cycle, so the loop normally has
                // time to see the cancellation.
                _monitoringDoorTask?.Wait(StandardDelays.TwoSecondsInMilliseconds); //two seconds time-out because task execution time is one second
                _monitoringDoorTask?.Dispose();

            }
            catch
            {
                // ignored
            }
            finally
            {
                _monitoringDoorTask = null;
                Trace.TraceInformation($"{GetType().Name} - StopMonitoring");
            }
        }
        #endregion
        #region Action

        /// <summary>
        /// Method used to open the door.
        /// This command won't wait that the command is done
        /// </summary>
        public void Open()
        {
            // Fire-and-forget, so the door may still be locked when this returns.
            _inputOutputSensors.UnlockedDoor(_delay);
        }

        #endregion

        #region Unit tests
        /// <summary>
        /// Method for Unit Tests
        /// throw not implemented exception for other solution
        /// </summary>
        public bool DoorModule_Simulation()
        {
            throw new NotImplementedException("DoorModule_Simulation : function should only be used for simulation setting");
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Method used to load all parameters need by the module
        /// </summary>
        public void LoadParameters()
        {
            try
            {
                _delay = _parametersManager.GetParameter("Door.UnlockDelay").GetValue().GetInt32();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Impossible to read door parameter : " + ex.Message);
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter,
                    "Impossible to load a parameter");
            }
        }

        #endregion
        #region Private

        /// <summary>
        /// Task used to monitoring the door
        /// </summary>
        private void DoorMonitoring()
        {
            //Update with door status with invalid value to ensure that the first time we do have a valid door status
            var doorStatus = (DoorStatus)(-1);
            while (!_monitoringDoorToken.IsCancellationRequested)
            {

                _inputOutputSensors.ReadInsertAreaAndDoorSensors(false);

                var door = _inputOutputSensors.UnlockedDoorSensor;
                if (door != doorStatus)
                {
                    doorStatus = door;
                    // The event is raised on the monitoring thread, and a handler that throws ends
                    // monitoring through the fault continuation.
                    DoorStatusChanged?.Invoke(door);
                }
                Thread.Sleep(StandardDelays.OneSecondInMilliseconds);
            }
        }

        private void NotifyException(Exception exception)
        {
            if (exception == null)
            {
                return;
            }

            // Only managed exceptions, at the top level or one level down, are forwarded; others
            // are dropped after being logged.
            if (exception is IManagedException managedException)
            {
                ManagedExceptionOccured?.Invoke(managedException);
            }
            else if (exception.InnerException is IManagedException innerException)
            {
                ManagedExceptionOccured?.Invoke(innerException);
            }
        }

        #endregion
    }
}
