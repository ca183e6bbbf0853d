using CommunicationPocos;
using System;

namespace CommunicationInterfaces
{
    /// <summary>
    /// Contract for log transfer. It does not extend ICommunicationModule, unlike most of these
    /// interfaces.
    /// </summary>
    public interface ILogHandlerCommunication
    {
        /// <summary>
        /// Send logs
        /// </summary>
        /// <param name="logHandler">List of logs</param>
        public void SendLogs(LogHandlerPoco logHandler);

        /// <summary>
        /// raise when logs are received
        /// </summary>
        public event Action<LogHandlerPoco> LogsReceived;
    }
}
