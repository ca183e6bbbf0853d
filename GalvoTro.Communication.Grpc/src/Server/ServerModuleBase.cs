/*
 * Base for server-side implementations of one interface. It listens to the proxy's
 * MessageReceived, ignores calls for other interfaces and deserializes the arguments. It then
 * invokes the same-named method on this instance by reflection and writes the serialized result,
 * or an $ERROR$ record, into the message's ReplyData. Outgoing notifications go through
 * SendMessageToClients, whose name is handed to ReflectionManager when the instance is built.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace GalvoTro.Communication.Grpc.Server
{
    public class ServerModuleBase
    {
        private readonly IServerProxy _serverProxy;
        private readonly string _interfaceName;

        protected ServerModuleBase(IServerProxy serverProxy)
        {
            _serverProxy = serverProxy;
            _serverProxy.MessageReceived += ServerProxyOnMessageReceived;

            _interfaceName = ReflectionManager.GetCommunicationInterface(_serverProxy.CommunicationConfig, GetType());

            BindEvents();
        }

        private void BindEvents()
        {
            ReflectionManager.SusbscribeEvents(this, nameof(SendMessageToClients));
        }

        private void ServerProxyOnMessageReceived(MessageParameter messageParameter)
        {
            if (messageParameter.InterfaceName != _interfaceName) return;

            try
            {
                object[] parameters = null;
                if (messageParameter.CallData != null)
                {
                    var parametersList = new List<object>();
                    foreach (var messageData in messageParameter.CallData)
                    {
                        var type = _serverProxy.CommunicationPocoManager.GetCommunicationPocoType(messageData.DataType);
                        parametersList.Add(SerializationManager.DeserializeCommunicationPoco(messageData.Data, type));
                    }

                    parameters = parametersList.ToArray();
                }

                // The method is looked up by name only, and parameters is null when the message
                // had no call data.
                var replyData = ReflectionManager.InvokeMethod(this, messageParameter.MethodName, parameters);

                if (replyData != null)
                {
                    // The reply goes back by writing ReplyData on the shared MessageParameter, not
                    // through a return value.
                    messageParameter.ReplyData = SerializationManager.SerializeCommunicationPoco(replyData);
                }
            }
            catch (Exception ex)
            {
                // Prefers a GrpcException code in hex: for example, ErrorCode 255 with message M
                // gives "FF - M". Otherwise the inner exception is used, then the exception's own
                // message.
                var error = ex as GrpcException != null
                    ? $"{(ex as GrpcException).ErrorCode:X} - {ex.Message}"
                    : ex.InnerException != null
                        ? (ex.InnerException as GrpcException) != null
                            ? $"{((GrpcException)ex.InnerException).ErrorCode:X} - {ex.InnerException.Message}"
                            : $"{ex.InnerException.Message}"
                        : ex.Message;
                messageParameter.ReplyData = new MessageData("$ERROR$", error);
            }
        }

        /// <summary>
        /// Sends exactly one serialized payload, matching the single-parameter rule the client
        /// enforces for notifications.
        /// </summary>
        private void SendMessageToClients<T>(string eventName, T data)
        {
            _serverProxy.SendMessageToClients(new MessageParameter(_interfaceName, eventName,
                SerializationManager.SerializeCommunicationPoco(data)));
        }
    }
}
