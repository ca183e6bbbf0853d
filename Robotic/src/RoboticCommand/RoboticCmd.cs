/*
 * Wraps an Action in a Task that is created but not started, tagged with a numeric id, and tracks
 * the command's progress as a cached status. The status changes only when UpdateTaskStatus is
 * called, so callers refresh it after starting or waiting. The second constructor builds a command
 * that has already failed, with no task, to carry an exception back to callers. Equality between
 * commands compares ids only.
 */
using System;
using System.Diagnostics;
using CommonData;
using CommunicationPocos;
using CommonDataEnumTypes;

namespace Robotic.RoboticCommand
{
    /// <summary>
    /// Represents a command to drive the robotic
    /// </summary>
    internal class RoboticCmd : IRoboticCmd
    {
        /// <summary>
        /// Stays 0 unless a constructor sets it. Error-form commands all share uint.MaxValue.
        /// </summary>
        private readonly uint _id = 0;
        private Action _cmd;
        private System.Threading.Tasks.Task _task;
        /// <summary>
        /// A snapshot rather than a live value: the status properties below report whatever the
        /// last UpdateTaskStatus call stored.
        /// </summary>
        private CommonDataEnumTypes.RoboticStatusCmd _statusCmd;
        private Exception _exception;

        public uint Id => _id;

        public CommonDataEnumTypes.RoboticStatusCmd StatusCmd => _statusCmd;

        public bool CmdInProgress => StatusCmd == CommonDataEnumTypes.RoboticStatusCmd.CmdInProgress;

        public bool IsTerminatedSuccessfully => StatusCmd == CommonDataEnumTypes.RoboticStatusCmd.CmdTerminatedSuccesfully;

        public bool IsTerminatedWithError => StatusCmd == CommonDataEnumTypes.RoboticStatusCmd.CmdTerminatedWithError;

        /// <summary>
        /// TaskCanceled and NoStatus count as neither terminated nor in progress.
        /// </summary>
        public bool IsTerminated => IsTerminatedWithError || IsTerminatedSuccessfully;

        public Exception Exception => _exception;

        public System.Threading.Tasks.Task Task => _task;
        
        /// <summary>
        /// Command instance constructor.
        /// </summary>
        /// <param name="cmdNumber">Command id</param>
        /// <param name="cmd">Action to execute</param>
        internal RoboticCmd(uint cmdNumber, Action cmd)
        {
            if (cmd == null)
            {
                string ErrorMessage = "Error RoboticCmd cannot have a null action.";
                System.Diagnostics.Trace.TraceError(ErrorMessage);
                throw new ArgumentNullException(ErrorMessage);
            }

            _id = cmdNumber;
            _cmd = cmd;
            // The task is left in the Created state, so the UpdateTaskStatus call that follows
            // sets CmdInProgress until StartCmd runs the action.
            _task = new System.Threading.Tasks.Task(_cmd);
            UpdateTaskStatus();
        }
        
        /// <summary>
        /// Command instance constructor with exception
        /// </summary>
        /// <param name="e">Exception to handle</param>
        internal RoboticCmd(Exception e)
        {
            // With no task, WaitTask returns true through the IsTerminated short-circuit and never
            // reaches _task.
            _id = uint.MaxValue;
            _cmd = null;
            _task = null;
            // Keeps the original exception as the inner exception, under the same message.
            _exception = new AggregateException(e.Message, e);
            _statusCmd = CommonDataEnumTypes.RoboticStatusCmd.CmdTerminatedWithError;
        }

        /// <summary>
        /// Start the task attach to the command
        /// </summary>
        public void StartCmd()
        {
            // Task.Start may be called only once per task; a second call throws
            // InvalidOperationException.
            _task.Start();
        }
        
        /// <summary>
        /// Wait the timeout size and return true if task has completed
        /// </summary>
        /// <param name="millisecondsTimeout">The number of milliseconds to wait</param>
        /// <returns>true if the task has completed; otherwise, false</returns>
        public bool WaitTask(int millisecondsTimeout)
        {
            // If the cached status already shows termination, no wait happens. A timeout of -1
            // waits indefinitely, and Task.Wait rethrows a faulted task's error as an
            // AggregateException. The cached status is not refreshed here.
            return IsTerminated || _task.Wait(millisecondsTimeout);
        }
        
        /// <summary>
        /// Update task status
        /// </summary>
        internal void UpdateTaskStatus()
        {
            // Only the error constructor leaves _task null.
            if(_task == null) 
                _statusCmd = CommonDataEnumTypes.RoboticStatusCmd.CmdTerminatedWithError;
            else
            {
                switch (_task.Status)
                {
                    case System.Threading.Tasks.TaskStatus.Created:
                    case System.Threading.Tasks.TaskStatus.WaitingForActivation:
                    case System.Threading.Tasks.TaskStatus.WaitingToRun:
                    case System.Threading.Tasks.TaskStatus.Running:
                    case System.Threading.Tasks.TaskStatus.WaitingForChildrenToComplete:
                        _statusCmd = CommonDataEnumTypes.RoboticStatusCmd.CmdInProgress;
                        break;
                    case System.Threading.Tasks.TaskStatus.RanToCompletion:
                        if(_task.IsFaulted)
                        {
                            // Keeps the first exception inside the task's AggregateException, not
                            // the wrapper.
                            _exception = _task.Exception.InnerException;
                            _statusCmd = CommonDataEnumTypes.RoboticStatusCmd.CmdTerminatedWithError;
                        }
                        else
                        {
                            _statusCmd = CommonDataEnumTypes.RoboticStatusCmd.CmdTerminatedSuccesfully;
                        }

                        break;
                    case System.Threading.Tasks.TaskStatus.Canceled:
                        // A cancelled command keeps IsTerminated false.
                        _statusCmd = CommonDataEnumTypes.RoboticStatusCmd.TaskCanceled;
                        break;
                    case System.Threading.Tasks.TaskStatus.Faulted:
                        // Unwraps the first inner exception so Exception exposes the action's own
                        // error.
                        _exception = _task.Exception.InnerException;
                        _statusCmd = CommonDataEnumTypes.RoboticStatusCmd.CmdTerminatedWithError;
                        break;
                    default:
                        _statusCmd = CommonDataEnumTypes.RoboticStatusCmd.NoStatus;
                        break;
                }
            }
        }
        

        public static bool operator ==(RoboticCmd? a, RoboticCmd? b)
        {
            // Any null operand gives false, even when both are null; otherwise commands with ids 5
            // and 5 are equal.
            if ((object)a == null || (object)b == null)
                return false;

            return a._id == b._id;
        }

        public static bool operator !=(RoboticCmd? a, RoboticCmd? b)
        {
            // Because == gives false for null, comparing null with anything here gives true.
            return !(a == b);
        }
    }
}
