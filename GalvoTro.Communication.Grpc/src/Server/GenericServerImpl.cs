/*
 * Implements the generic gRPC service. Call turns an incoming CallMessage into a MessageParameter
 * and raises MessageForServer so that a handler can fill ReplyData, which is returned as the
 * CallReply. Subscribe keeps one NotificationStream per client name and returns a task that stays
 * pending until that stream is closed, so the server-streaming call stays open for
 * SendMessageToClients. Unsubscribe and UnsubscribeAllClients close streams, which releases those
 * pending tasks. Every access to the client dictionary happens under _lock, so broadcasts,
 * registrations and removals run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Grpc.Core;
using System.Threading.Tasks;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace GalvoTro.Communication.Grpc.Server
{
    internal class GenericServerImpl : Generic.GenericService.GenericServiceBase
    {
        private readonly object _lock;
        /// <summary>
        /// Keyed by ClientName; holds at most one stream per name.
        /// </summary>
        private readonly Dictionary<string, NotificationStream> _registredClients;

        public GenericServerImpl()
        {
            _lock = new object();
            _registredClients = new Dictionary<string, NotificationStream>();
        }

        public event Action<MessageParameter> MessageForServer;

        /// <summary>
        /// Writes to each client in turn while holding the lock. Each write waits for completion,
        /// so a slow client delays the rest and blocks subscription changes. A failing client is
        /// logged and skipped, and the others still receive the notification.
        /// </summary>
        public void SendMessageToClients(Generic.Notification notification)
        {
            lock (_lock)
            {
                foreach(var client in _registredClients)
                {
                    try
                    {
                        if (CommunicationConfig.EnableDebugTraces)
                        {
                            TraceManager.DebugTrace(GetNotificationTrace(client.Key, notification));
                        }

                        client.Value.Write(notification);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError("Operation failed: " + GetNotificationTrace(client.Key, notification));
                        Trace.TraceError(e.ToString());
                    }
                }
            }
        }

        private string GetNotificationTrace(string clientName, Generic.Notification notification)
        {
            return $"Sending notification {notification.InterfaceName}.{notification.EventName} to client {clientName}";
        }

        public void UnsubscribeAllClients()
        {
            lock (_lock)
            {
                foreach(var client in _registredClients)
                {
                    Trace.TraceInformation("Closing notification stream for client: "+client.Key);
                    client.Value.Close();
                }
                // Cleared after the loop, because removing entries inside the foreach would
                // invalidate the enumerator.
                _registredClients.Clear();
            }
        }

        public override Task<Generic.CallReply> Call(Generic.CallMessage message, ServerCallContext context)
        {
            // Runs the dispatch on the thread pool; the call context is not used.
            return Task.Run(() => CallServer(message));
        }

        private Generic.CallReply CallServer(Generic.CallMessage message)
        {
            TraceManager.DebugTrace($"Server has received message: {message.InterfaceName}.{message.MethodName}");

            MessageParameter param;

            // A call without DataType entries becomes a parameter with null CallData.
            if (message.DataType == null || message.DataType.Count == 0)
            {
                param = new MessageParameter(message.InterfaceName, message.MethodName);
            }
            else
            {
                var dataList = new List<MessageData>();
                for (var i = 0; i < message.DataType.Count; i++)
                {
                    // Pairs entries by index, so Data must hold at least DataType.Count items. For
                    // example, DataType [A, B] with Data [x, y] gives (A, x) and (B, y).
                    dataList.Add(new MessageData(message.DataType[i], message.Data[i]));
                }

                param = new MessageParameter(message.InterfaceName, message.MethodName, dataList.ToArray());
            }

            // With no handler, or a handler that leaves ReplyData null, the reply is empty and is
            // traced as void. With several handlers, the last one to set ReplyData wins.
            MessageForServer?.Invoke(param);

            var reply = new Generic.CallReply();
            if (param.ReplyData != null)
            {
                TraceManager.DebugTrace($"Server processed message {message.InterfaceName}.{message.MethodName} " +
                                        $"and returns {param.ReplyData.DataType}");
                reply.DataType = param.ReplyData.DataType;
                reply.Data = param.ReplyData.Data;
            }
            else
            {
                TraceManager.DebugTrace($"Server processed message {message.InterfaceName}.{message.MethodName} " +
                                        $"and returns void.");
            }
            return reply;
        }

        public override Task Subscribe(Generic.ClientInfo request, IServerStreamWriter<Generic.Notification> responseStream, ServerCallContext context)
        {
            lock (_lock)
            {
                // A repeated name closes the older stream, which completes that client's earlier
                // Subscribe task, and then replaces it.
                if (_registredClients.TryGetValue(request.ClientName, out var previousStream))
                {
                    Trace.TraceWarning("The client " + request.ClientName + " has already been subscribed");
                    previousStream.Close();
                    _registredClients.Remove(request.ClientName);
                }

                var notificationStream = new NotificationStream(responseStream);
                _registredClients.Add(request.ClientName, notificationStream);

                Trace.TraceInformation("Notification stream has been created for client: "+request.ClientName);

                //To notify the client that communication is OK from server to client
                notificationStream.Write(
                    new Generic.Notification
                    {
                        ServerName = Constants.ServerName,
                        InterfaceName = nameof(GenericServerImpl),
                        EventName = Constants.ConnectionOk
                    });

                // Blocks a thread-pool thread until Close is called; when this task completes, the
                // server stream ends.
                return Task.Run(() => notificationStream.Wait());
            }
        }

        public override Task<Generic.Empty> Unsubscribe(Generic.ClientInfo request, ServerCallContext context)
        {
            lock (_lock)
            {
                if (_registredClients.TryGetValue(request.ClientName, out var notificationStream))
                {
                    Trace.TraceInformation("Closing notification stream for client: "+request.ClientName);
                    notificationStream.Close();
                    _registredClients.Remove(request.ClientName);
                }
                else
                {
                    Trace.TraceError("The client " + request.ClientName + " has no subscription");
                }

                // Returns an empty reply whether or not the client was registered.
                return Task.Run(() => new Generic.Empty());
            }
        }
    }
}
