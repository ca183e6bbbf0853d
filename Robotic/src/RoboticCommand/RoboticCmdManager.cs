using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Robotic.RoboticCommand;
using CommonData;

namespace Robotic.RoboticCommand
{
    /// <summary>
    /// Represent a command manager class
    /// </summary>
    public class RoboticCmdManager : IRoboticCmdManager
    {
        /// <summary>
        /// Command list
        /// </summary>
        private List<IRoboticCmd> _list;
        /// <summary>
        /// Unique Id
        /// </summary>
        private UnicId _unicId;
        public RoboticCmdManager()      
        {
            _list = new List<IRoboticCmd>();
            _unicId = new UnicId(0);
        }

        /// <summary>
        /// Create a cmd and run asynchronously
        /// </summary>
        /// <param name="cmd">Cmd to execute</param>
        /// <returns>Instance of created command</returns>
        public IRoboticCmd RunCmd(Action cmd)
        {
            lock (_list)
            {
                // The id is taken, the command added and the task started under one lock, so the
                // list order follows id order, and GetCmdById can find the command as soon as it
                // is running.
                RoboticCmd newCmd = new RoboticCmd(_unicId.NextSequenceNumber(), cmd);
                _list.Add(newCmd);
                newCmd.StartCmd();

                return newCmd;
            }
        }
        
        /// <summary>
        /// Create a cmd and run it synchronously or asynchronously
        /// </summary>
        /// <param name="cmd">Cmd to execute</param>
        /// <param name="Mode">Synchronous or Asynchronous</param>
        /// <param name="throwException">Trigger to throw exception. Default false</param>
        /// <returns>Instance of created command</returns>
        public IRoboticCmd RunCmd(Action cmd,CommonDataEnumTypes.CallingMode Mode, bool throwException = false) 
        {
            var k = RunCmd(cmd);

            if (Mode == CommonDataEnumTypes.CallingMode.Blocking)
                return WaitEndCmd(k, -1, throwException);
            
            return k;
        }

        /// <summary>
        /// Wait Cmd has been executed
        /// </summary>
        /// <param name="cmd">IRoboticCmd to wait</param>
        /// <param name="timeout">Timeout in ms</param>
        /// <param name="throwException">If true, throw the exception in error cases, else return the cmd</param>
        /// <returns>Instance of created command. Status will be updated</returns>
        public IRoboticCmd WaitEndCmd(IRoboticCmd cmd, int timeout, bool throwException = false)
        {
            if(cmd == null)
            {
                // A null command gives an error command instead of an exception, and it throws
                // only when the caller reads its Exception.
                return new RoboticCmd(new Exception("Cmd doesn't exist"));
            }

            (cmd as RoboticCmd)?.UpdateTaskStatus();

            // If cmd not terminated
            if (!cmd.IsTerminated)
            {
                // If no timeout, return directly without removing.
                if (timeout == 0)
                {
                    // A timeout of 0 only refreshes the status; an unfinished command stays in the
                    // pending list.
                    return cmd;
                }

                // Wait until the end of the command or the end of the timeout
                try
                {
                    (cmd as RoboticCmd)?.WaitTask(timeout);
                }
                catch
                {
                    
                }
                // Update the status of the task
                (cmd as RoboticCmd)?.UpdateTaskStatus();

            }

            // Remove the command from the list if we get out of the previous condition and if command is terminated

            if (cmd.IsTerminated)
            {
                // Only finished commands leave the list, so commands that are still running can
                // still be found by id.
                lock (_list)
                {
                    _list.Remove(cmd);
                }
            }

            // The non-short-circuit & evaluates both sides, which is harmless here because both
            // are plain bool reads.
            if (cmd.IsTerminatedWithError & throwException)
            {
                throw (cmd.Exception);
            }
            return cmd;
        }
        
        /// <summary>
        /// Wait that the first cmd of table has been terminated
        /// </summary>
        /// <param name="cmds">cmds table</param>
        /// <param name="timeout">Timeout in ms</param>
        /// <param name="throwException">If true, throw the exception in error cases, else return the index</param>
        /// <returns>Index of first ended cmd. If timeout, return -1</returns>
        public int WaitEndAnyCmd(IRoboticCmd[] cmds, int timeout, bool throwException = false)
        {
            Dictionary<int, int> indexs = new Dictionary<int, int>();
            var cmdRef = new List< System.Threading.Tasks.Task>();
            int k = 0;

            for(int i = 0; i< cmds.Length; i++)
            {
                // Commands that are already finished are not waited on. This reads the status
                // cached at the last update, so a command that finished since then is still
                // counted as in progress.
                if ((cmds[i] as RoboticCmd).CmdInProgress)
                {
                    cmdRef.Add((cmds[i] as RoboticCmd).Task);
                    // WaitAny returns a position in cmdRef, and this map turns it back into an
                    // index in cmds. For example, if cmds[0] is already finished and cmds[1] is
                    // running, cmdRef[0] maps to 1.
                    indexs.Add(k, i);
                    k++;
                }
            }

            // WaitAny returns -1 when the timeout passes, before the index lookup. When every
            // command is already finished, cmdRef is empty and the first command is returned.
            int indexEnded;
            if (cmdRef.Count == 0 && cmds.Length > 0)
            {
                indexEnded = 0;
            }
            else
            {
                var id = System.Threading.Tasks.Task.WaitAny(cmdRef.ToArray(), timeout);
                if (id == -1)
                    return -1;

                indexEnded = indexs[id];
            }

            (cmds[indexEnded] as RoboticCmd).UpdateTaskStatus();

            if (cmds[indexEnded].IsTerminated)
            {
                lock (_list)
                {
                    _list.Remove(cmds[indexEnded]);
                }
            }


            if ((cmds[indexEnded] as RoboticCmd).IsTerminatedWithError & throwException)
            {
                throw ((cmds[indexEnded] as RoboticCmd).Exception);
            }

            return indexEnded;

        }

        /// <summary>
        /// Return cmd associate with Id
        /// </summary>
        /// <param name="idCmd">Cmd id</param>
        /// <returns>Instance of Cmd. Null if not exist.</returns>
        public IRoboticCmd GetCmdById(uint idCmd)
        {
            lock (_list)
            {
                // If ids ever repeat, for example after the counter wraps, the most recently added
                // match is returned.
                return _list.Where(t => t.Id == idCmd).LastOrDefault();
            }
        }

        /// <summary>
        /// Get the number of command pending
        /// </summary>
        /// <returns>Number of command pending.</returns>
        public int GetNbCommand()
        {
            lock (_list)
            {
                return _list.Count;
            }
        }
    }
}
