/*
 * Opens and closes a pinch by switching a solenoid valve, and confirms each move by reading a
 * sensor through a board driver. MovePinch hands the work to the command manager as a command.
 * That command drives the valve and polls the sensor every 20 ms until it shows the target status
 * or the movement timeout passes. It then either waits a settling time or drives the valve back
 * and throws. LoadParameters must run before MovePinch, and PinchSensorBoardDriver must be set
 * before any sensor read, while _pinchCommand keeps the last command for WaitEndCmd.
 */
using System;
using System.Diagnostics;
using System.Threading;
using CommonException;
using CommonException.Data;
using Parameters.Interface;
using Robotic.BoardCommunication;
using Robotic.BoardCommunication.Data;
using Robotic.InputOutputSensors;
using Robotic.RoboticCommand;

namespace Robotic.Robot
{
    public class Pinch : IPinch, ISubModule
    {
        #region Private variables
        /// <summary>
        /// Timeout and settling times, in milliseconds since they are compared with Stopwatch
        /// milliseconds and passed to Thread.Sleep; filled by LoadParameters.
        /// </summary>
        private int _pinchTimeoutMovement;
        private int _pinchWaitCloseDuration;
        private int _pinchWaitOpenDuration;
        /// <summary>
        /// Time from the valve switch until the sensor matched or the timeout passed, rewritten by
        /// each MovePinch command run.
        /// </summary>
        private int _pinchMovementDuration;
        #endregion

        #region Private objects
        private IParametersManager _parametersManager;
        private IRoboticCmdManager _cmdManager;

        private IRoboticCmd _pinchCommand;
        private IRobot? _module;
        private readonly IInputOutputSensors _inputOutputSensors;
        

        //Objet driver
        private IBoardDriver _pinchSensorBoardDriver;
        #endregion

        #region Property
        /// <summary>
        /// Get or set the module
        /// </summary>
        public IModuleBase? Module
        {
            get { return _module; }
            // Throws InvalidCastException if a non-null value does not implement IRobot.
            set { _module = (IRobot?)value; }
        }

        public IBoardDriver PinchSensorBoardDriver {
            get { return _pinchSensorBoardDriver; }
            set {  _pinchSensorBoardDriver = value; }
        }

        public int PinchMovementDuration => _pinchMovementDuration;
        public Func<bool> IsParentModuleSimulated { get; set; } = () => false;
        #endregion

        #region Constructeur
        public Pinch(IParametersManager parameterManager, IRoboticCmdManager cmdManager, IInputOutputSensors inputOutputSensors) :base()
        {
            _parametersManager = parameterManager;
            _cmdManager =cmdManager;
            _inputOutputSensors = inputOutputSensors;
        }
        #endregion

        #region Configuration
        /// <summary>
        /// Load the parameters
        /// </summary>
        public void LoadParameters()
        {
            try
            {
                _pinchTimeoutMovement = _parametersManager.GetParameter("Robot.Pinch.TimeoutMovement").GetValue().GetInt32();
                _pinchWaitCloseDuration = _parametersManager.GetParameter("Robot.Pinch.WaitCloseDuration").GetValue().GetInt32();
                _pinchWaitOpenDuration = _parametersManager.GetParameter("Robot.Pinch.WaitOpenDuration").GetValue().GetInt32();
            }
            catch (Exception e)
            {
                Trace.TraceError("Impossible to read pinch parameter : " + e.Message);
                // Only the inner message is traced; the original exception is not attached.
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }
        }
        #endregion

        #region public interface
        public void SetPinchState(CommonDataEnumTypes.PinchRequest state) {
                
            // The valve output is on only for a Close request; any other request turns it off.
            _inputOutputSensors.SetSolenoidValveOutput(SolenoidValves.ClosePinch, state == CommonDataEnumTypes.PinchRequest.Close);

            
        }
        
        public CommonDataEnumTypes.PinchStatus GetPinchState() {
            BData_Q_ReadInputStates data = new BData_Q_ReadInputStates();
            PinchSensorBoardDriver.ExecuteBoardCommand(data);
            return data.rPinchState;
            
        }

        /// <summary>
        /// Wait the end of the pinch command
        /// </summary>
        public void WaitEndCmd(int TimeOut)
        {
            // Waits on the command last started by MovePinch.
            _cmdManager.WaitEndCmd(_pinchCommand, TimeOut, true);
        }

        public IRoboticCmd MovePinch(CommonDataEnumTypes.PinchRequest request, CommonDataEnumTypes.CallingMode mode, bool throwException)
        {

            // pinch open if enum == 0, else close
            _pinchCommand = _cmdManager.RunCmd(() =>
            {
                // Target sensor status: Open for an Open request, NotOpen otherwise.
                CommonDataEnumTypes.PinchStatus state = (request == CommonDataEnumTypes.PinchRequest.Open) ? CommonDataEnumTypes.PinchStatus.Open : CommonDataEnumTypes.PinchStatus.NotOpen;
                Stopwatch sw = Stopwatch.StartNew();
                //This command is sent to a solenoid valve
                //SET PINCH STATE
                SetPinchState(request);
                
                // manage timeout
                while (GetPinchState() != state && sw.ElapsedMilliseconds < _pinchTimeoutMovement)
                {
                    // With a 1000 ms timeout the sensor is read about 50 times before giving up.
                    Thread.Sleep(20);
                }

                // Measured before the settling wait, so it covers only the sensor-confirmed
                // motion.
                _pinchMovementDuration = (int)sw.ElapsedMilliseconds;

                //Wait for the end of the pinch movement without autocontrol
                if (GetPinchState() == state)
                {
                    // Fixed settling pause after the sensor confirms, covering the rest of the
                    // mechanical travel.
                    Thread.Sleep(request == CommonDataEnumTypes.PinchRequest.Open ? _pinchWaitOpenDuration : _pinchWaitCloseDuration);
                    sw.Stop();
                    Trace.TraceInformation($"{nameof(MovePinch)} PinchRequest: {request}, executed in {sw.ElapsedMilliseconds}ms");
                }
                else
                {
                    // On timeout the valve is driven back before the error is thrown, so a failed
                    // open leaves it commanded closed and a failed close leaves it commanded open.
                    switch (request)
                    {
                        case CommonDataEnumTypes.PinchRequest.Open:
                            SetPinchState(CommonDataEnumTypes.PinchRequest.Close);
                            throw new ManagedException(ErrorCodes.PinchNotOpened, "Opening pinch error");
                        case CommonDataEnumTypes.PinchRequest.Close:
                            SetPinchState(CommonDataEnumTypes.PinchRequest.Open);
                            throw new ManagedException(ErrorCodes.PinchNotClosed, "Closing pinch error");
                    }
                }

                return;
                
            });

            // Nonblocking returns the running command; otherwise waits on it with -1 as timeout
            // and returns the manager's result.
            if (mode == CommonDataEnumTypes.CallingMode.Nonblocking)
                return _pinchCommand;
            else
                return _cmdManager.WaitEndCmd(_pinchCommand, -1, throwException);
        }
        #endregion


    }

}
