/*
 * Sends a LogHandlerPoco through the inherited ServerCall and declares a LogsReceived event
 * carrying the same poco type; the constructor only hands the proxy to ClientModuleBase.
 */
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Tracer;
using System;

namespace ServiceSoftware.Communication.Clients
{
    class ClientLogHandler : ClientModuleBase, ILogHandlerCommunication
    {
        public event Action<LogHandlerPoco> LogsReceived;

        public ClientLogHandler(IClientProxy clientProxy) : base(clientProxy) { }

        public void SendLogs(LogHandlerPoco tracerHandler)
        {
            ServerCall(tracerHandler);
        }
    }
}
