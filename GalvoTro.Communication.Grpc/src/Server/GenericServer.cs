/*
 * Hosts a gRPC server for one generic service and connects it to the rest of the program.
 * CreateServer builds and starts the server around a new GenericServerImpl. Messages from that
 * implementation pass through InternalServerOnMessageForServer to the MessageReceived event.
 * SendMessageToClients turns a MessageParameter into a notification that the implementation pushes
 * to its clients. All three public methods work on the server and implementation fields under one
 * lock, and CloseServer and SendMessageToClients use the implementation that CreateServer assigns,
 * so CreateServer has to run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Grpc.Core;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace GalvoTro.Communication.Grpc.Server
{
    public class GenericServer
    {
        private readonly object _lock = new();
        
        private global::Grpc.Core.Server _server;

        private GenericServerImpl _genericServerImpl;

        public event Action<MessageParameter> MessageReceived;

        /// <summary>
        /// Each call replaces both the implementation and the server fields with new instances and
        /// starts the new server.
        /// </summary>
        public void CreateServer(ICommunicationConfig config, ServerVisibility serverVisibility)
        {
            lock (_lock)
            {
                _genericServerImpl = new GenericServerImpl();

                // An unknown visibility throws ArgumentException here, after the implementation
                // field has been replaced but before any server is built.
                var serverIpAddress = GetServerIpAddress(serverVisibility);
                
                Trace.TraceInformation($"Creating communicationserver @{serverIpAddress}:{config.Port}");

                // Used as both the send and the receive limit, in bytes: 8388608 = 8 × 1024 ×
                // 1024.
                const int MaxMessageLength = 8388608;

                var channelOptions = new List<ChannelOption>
                {
                    new ("grpc.max_send_message_length", MaxMessageLength),
                    new ("grpc.max_receive_message_length", MaxMessageLength),
                    new ("grpc.grpc_arg_max_connection_idle_ms", 10000),
                };
                
                _server = new global::Grpc.Core.Server(channelOptions)
                {
                    Services = { Generic.GenericService.BindService(_genericServerImpl) },
                    Ports = { new ServerPort(serverIpAddress, config.Port, ServerCredentials.Insecure) }
                };
            
                // The handler is attached before Start, so messages that arrive once the server is
                // running already reach MessageReceived.
                _genericServerImpl.MessageForServer += InternalServerOnMessageForServer;
                
                Trace.TraceInformation("Starting communication server...");
                _server.Start();
            }
        }

        public void CloseServer()
        {
            lock (_lock)
            {
                _genericServerImpl.UnsubscribeAllClients();
                Trace.TraceInformation("Closing communication server...");

                // The shutdown is awaited synchronously, so the lock stays held and the caller
                // blocks until the server has stopped.
                _server.ShutdownAsync().Wait();
                _genericServerImpl.MessageForServer -= InternalServerOnMessageForServer;
                
                Trace.TraceInformation("Communication server successfully closed.");
            }
        }

        public void SendMessageToClients(MessageParameter messageParameter)
        {
            lock (_lock)
            {
                var notification = new Generic.Notification
                {
                    ServerName = "GRPC Server",
                    InterfaceName = messageParameter.InterfaceName,
                    EventName = messageParameter.MethodName,
                };

                // Only the first CallData entry is copied into the notification; with null
                // CallData, DataType and Data keep their defaults.
                if (messageParameter.CallData != null)
                {
                    notification.DataType = messageParameter.CallData[0].DataType;
                    notification.Data =  messageParameter.CallData[0].Data;
                }
                
                _genericServerImpl.SendMessageToClients(notification);
            }
        }
        
        private void InternalServerOnMessageForServer(MessageParameter message)
        {
            // A message whose interface name equals this class name counts as a connection test:
            // it is traced and never raised to subscribers.
            if (message.InterfaceName == nameof(GenericServer))
            {
                TraceManager.DebugTrace("Connection test received.", nameof(InternalServerOnMessageForServer));
                return;
            }

            MessageReceived?.Invoke(message);
        }

        private string GetServerIpAddress(ServerVisibility serverVisibility)
        {
            return serverVisibility switch
            {
                ServerVisibility.LocalHost => "localhost",
                ServerVisibility.Network => "0.0.0.0",
                _ => throw new ArgumentException(
                    $"Unexpected server visibility: {serverVisibility}")
            };
        }
    }
}
