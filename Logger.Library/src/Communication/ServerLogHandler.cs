using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Server;
using System;

namespace Logger.Communication
{
    /// <summary>
    /// Server side of the log transfer. The desktop tool calls SendLogs with its queued traces;
    /// LogsReceived hands them to the logger library, which stores them in the day's log database.
    /// </summary>
    internal class ServerLogHandler : ServerModuleBase, ILogHandlerCommunication
    {
        public event Action<LogHandlerPoco> LogsReceived;

        public ServerLogHandler(IServerProxy serverProxy)
            : base(serverProxy)
        {
        }

        public void SendLogs(LogHandlerPoco logHandler)
        {
            LogsReceived?.Invoke(logHandler);
        }
    }
}
