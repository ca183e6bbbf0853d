using CommonDataEnumTypes;
namespace Robotic.RoboticCommand
{
    /// <summary>
    /// Handle on an asynchronous robotic action and its end state.
    /// </summary>
    public interface IRoboticCmd
    {
        /// <summary>
        /// Command Identifier
        /// </summary>
        uint Id { get; }

        /// <summary>
        /// Command Status
        /// </summary>
        public RoboticStatusCmd StatusCmd { get; }

        /// <summary>
        /// Command is busy
        /// </summary>
        bool CmdInProgress { get; }

        /// <summary>
        /// Command is terminated with success
        /// </summary>
        bool IsTerminatedSuccessfully { get; }

        /// <summary>
        /// Command is terminated with error
        /// </summary>
        bool IsTerminatedWithError { get; }

        /// <summary>
        /// Command is terminated ( with error or not ) 
        /// </summary>
        bool IsTerminated { get; }

        /// <summary>
        /// Exception recorded for the command, if any.
        /// </summary>
        Exception? Exception { get; }
    }

    /// <summary>
    /// Runs actions as robotic commands and waits on them.
    /// </summary>
    public interface IRoboticCmdManager
    {
        /// <summary>
        /// The overload without Mode uses the defaults of its implementation.
        /// </summary>
        IRoboticCmd RunCmd(Action cmd);
        IRoboticCmd RunCmd(Action cmd, CallingMode Mode, bool throwException = false);
        IRoboticCmd WaitEndCmd(IRoboticCmd cmd, int timeout, bool throwException = false);
        /// <summary>
        /// Waits on several commands at once and returns an int result.
        /// </summary>
        int WaitEndAnyCmd(IRoboticCmd[] cmds, int timeout, bool throwException = false);
        /// <summary>
        /// Looks up an earlier command by the Id it carries.
        /// </summary>
        IRoboticCmd GetCmdById(uint idCmd);
    }

}
