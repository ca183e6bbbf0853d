/*
 * Wraps a real pinch and forwards its properties, while simulating opening and closing it.
 * MovePinch, SetPinchState and GetPinchState each take one of two paths. When
 * IsParentModuleSimulated returns true, they run the simulated behaviour directly. Otherwise they
 * pass the real call, routed through RoboticManager.Execute, plus a succeeding alternative and a
 * failing alternative to SimulateMethod. Simulated state lives in the shared SimulationPersistent
 * store: SetPinchState writes it and GetPinchStateSimulated reads it. Simulated moves run as
 * commands on the supplied command manager, so callers can wait on them like real moves.
 */
using Robotic.Robot;
using Simulation.Base.Helper;
using Simulation.Base.Interfaces;
using Simulation.Base;
using System.Diagnostics;
using System;
using CommonDataEnumTypes;
using Robotic;
using CommonException;
using CommonException.Data;
using System.Threading.Tasks;
using Robotic.RoboticCommand;
using Simulation.Base.Persistence;
using Robotic.BoardCommunication;
using System.Linq.Expressions;

namespace Simulation.Robotic.Modules
{
    public class PinchSimulation : SimulationDecoratorBase, IPinch
    {
        private readonly IPinch _pinch;
        private readonly IRoboticCmdManager _cmdManager;
        /// <summary>
        /// Shared persistent store; the pinch status is kept under section "Robot", key
        /// "PinchStatus".
        /// </summary>
        private SimulationPersistent simuPersistenceValues = SimulationPersistent.PersistentValues;
        /// <summary>
        /// Milliseconds that a simulated move keeps its command running.
        /// </summary>
        private readonly int _pinchDelaySimulationMovement = 1000;

        public IBoardDriver PinchSensorBoardDriver
        {
            get
            {
                return _pinch.PinchSensorBoardDriver;
            }
            set
            {
                _pinch.PinchSensorBoardDriver = value;
            }
        }

        public IPinch Pinch
        {
            get
            {
                return _pinch;
            }
        }

        public int PinchMovementDuration
        {
            get { return _pinch.PinchMovementDuration; }
        }

        public IModuleBase Module
        {
            get
            {
                return _pinch.Module;
            }

            set
            {
                _pinch.Module = value;
            }
        }

        /// <summary>
        /// Falls back to a function returning false when no pinch was supplied; the setter writes
        /// through to the pinch without that guard.
        /// </summary>
        public Func<bool> IsParentModuleSimulated
        {
            get
            {
                if (_pinch != null)
                {
                    return _pinch.IsParentModuleSimulated;
                }
                return () =>
                {
                    return false;
                };
            }
            set
            {
                _pinch.IsParentModuleSimulated = value;
            }
        }

        public PinchSimulation(IPinch pinch, IRoboticCmdManager cmdManager, ISimulationInvoker invoker)
            : base(invoker)
        {
            _pinch = pinch;
            _cmdManager = cmdManager;
        }

        public IRoboticCmd MovePinch(PinchRequest request, CallingMode mode, bool throwException)
        {
            // The parent module is simulated, so the move is simulated directly without calling
            // SimulateMethod.
            if (IsParentModuleSimulated.Invoke())
            {
                Trace.TraceInformation("Simulated Method MovePinch", request, mode);
                // SetPinchState runs inside the command; with the parent module simulated it takes
                // its own direct branch and writes the persisted status.
                IRoboticCmd cmd = _cmdManager.RunCmd(
               () =>
               {
                   // The status is written before the 1000 ms delay, so a reader during the move
                   // already sees the target state.
                   SetPinchState(request);
                   Task.Delay(_pinchDelaySimulationMovement).Wait();
               });
                // A failed command is returned before the mode check, so even blocking callers get
                // it back without waiting.
                if (cmd.StatusCmd == RoboticStatusCmd.CmdTerminatedWithError)
                    return cmd;

                if (mode == CallingMode.Nonblocking)
                    return cmd;

                // A timeout of -1 is passed to WaitEndCmd, together with the caller's
                // throwException choice.
                return _cmdManager.WaitEndCmd(cmd, -1, throwException);
            }
            return SimulateMethod(
                () => RoboticManager.Execute(() => _pinch.MovePinch(request, mode, throwException)),
                SimulationReference.Reference1.Create(() =>
                {
                    Trace.TraceInformation("Simulated Method MovePinch", request, mode);
                    IRoboticCmd cmd = _cmdManager.RunCmd(
                    () =>
                    {
                        SetPinchState(request);
                        Task.Delay(_pinchDelaySimulationMovement).Wait();
                    });
                    if (cmd.StatusCmd == RoboticStatusCmd.CmdTerminatedWithError)
                        return cmd;

                    if (mode == CallingMode.Nonblocking)
                        return cmd;

                    return _cmdManager.WaitEndCmd(cmd, -1, throwException);
                }),
                SimulationReference.Reference2.Create(() =>
                {
                    // The Reference2 command always throws: PinchNotOpened for Open requests,
                    // PinchNotClosed for any other request.
                    IRoboticCmd cmd = _cmdManager.RunCmd(
                    () =>
                    {
                        if (request == PinchRequest.Open)
                            throw new ManagedException(ErrorCodes.PinchNotOpened, "Opening pinch error");
                        else
                            throw new ManagedException(ErrorCodes.PinchNotClosed, "Closing pinch error");

                    });
                    if (cmd.StatusCmd == RoboticStatusCmd.CmdTerminatedWithError)
                        return cmd;

                    if (mode == CallingMode.Nonblocking)
                        return cmd;

                    return _cmdManager.WaitEndCmd(cmd, -1, throwException);
                }));
        }

        public void SetPinchState(PinchRequest state)
        {
            // Close is stored as NotOpen; any other request is stored as Open.
            if (IsParentModuleSimulated.Invoke())
            {
                // Simulate
                simuPersistenceValues.SetValue("Robot", "PinchStatus", state == PinchRequest.Close ? PinchStatus.NotOpen : PinchStatus.Open);
            }
            else
            {
                SimulateMethod(
                    () => RoboticManager.Execute(() => _pinch.SetPinchState(state)),
                    SimulationReference.Reference1.Create(() =>
                    {
                        simuPersistenceValues.SetValue("Robot", "PinchStatus", state == PinchRequest.Close ? PinchStatus.NotOpen : PinchStatus.Open);
                    }),
                    SimulationReference.Reference2.Create(() =>
                    {
                        // The failing alternative throws the same error codes as MovePinch's
                        // failing command, but directly rather than inside a command.
                        if (state == PinchRequest.Open)
                            throw new ManagedException(ErrorCodes.PinchNotOpened, "Opening pinch error");
                        else
                            throw new ManagedException(ErrorCodes.PinchNotClosed, "Closing pinch error");
                    }));
            }
        }

        public PinchStatus GetPinchState()
        {
            if (IsParentModuleSimulated.Invoke())
            {
                // Reads the persisted value without consulting the real pinch.
                return GetPinchStateSimulated();
            }

            return SimulateMethod(
                () => RoboticManager.Execute(() => _pinch.GetPinchState()),
                SimulationReference.Reference1.Create(() =>
                {
                    return GetPinchStateSimulated();
                }),
                SimulationReference.Reference2.Create<PinchStatus>(() =>
                {
                    // Create<PinchStatus> fixes the lambda's return type, since its body only
                    // throws.
                    throw new ManagedException("Simulation Error trigged GetPinchState");
                }));
        }

        public void LoadParameters()
        {
            _pinch.LoadParameters();
        }

        private PinchStatus GetPinchStateSimulated()
        {
            // Returns Open when no status has been stored yet.
            return simuPersistenceValues.GetValue<PinchStatus>("Robot", "PinchStatus", PinchStatus.Open);
        }

        private PinchStatus GetPinchStateRobotic()
        {
            // Routes the real read through RoboticManager.Execute, like the real branch of
            // GetPinchState.
            return RoboticManager.Execute(() => _pinch.GetPinchState());
        }

        private PinchStatus GetPinchStateDefault()
        {
            // Gives the same result as GetPinchStateSimulated, including the Open default.
            return GetPinchStateSimulated();
        }
    }
}
