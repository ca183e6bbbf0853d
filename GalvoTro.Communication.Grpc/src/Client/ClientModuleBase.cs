/*
 * Base for client-side stubs of one remote interface. Derived members call ServerCall, which sends
 * the caller's name and the serialized arguments through the IClientProxy and deserializes the
 * reply from the type name it carries. It also listens to the proxy's MessageReceived and turns
 * server notifications for its own interface into local event invocations. The interface name and
 * the map from event name to invocator are both resolved once in the constructor by
 * ReflectionManager, from the config and the runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace GalvoTro.Communication.Grpc.Client
{
    public class ClientModuleBase
    {
        #region Fields

        private readonly IClientProxy _clientProxy;
        private readonly string _interfaceName;
        /// <summary>
        /// Keyed by the notification's method name. It may be null, which the message handler
        /// treats as having no binding.
        /// </summary>
        private readonly Dictionary<string, EventInvocator> _eventInvocators;

        #endregion

        #region Constructor

        protected ClientModuleBase(IClientProxy clientProxy)
        {
            _clientProxy = clientProxy;
            _clientProxy.MessageReceived += ClientProxyOnMessageReceived;

            // Uses GetType(), so the derived class decides which interface name is used for
            // outgoing calls and matched for incoming notifications.
            _interfaceName = ReflectionManager.GetCommunicationInterface(_clientProxy.CommunicationConfig, GetType());

            _eventInvocators = ReflectionManager.GetEventInvocator(this);
        }

        #endregion

        #region Client calls

        /// <summary>
        /// CallerMemberName fills methodName with the calling member's name, so a derived member
        /// named X calls X on the server interface.
        /// </summary>
        protected object ServerCall([CallerMemberName] string methodName = null)
        {
            var reply = _clientProxy.Call(new MessageParameter(_interfaceName, methodName));
            return reply.IsEmpty ? null : DeserializeServerReply(reply);
        }

        /// <summary>
        /// The overloads take up to five arguments and all funnel into CallProxy, where each
        /// argument becomes one MessageData in order.
        /// </summary>
        protected object ServerCall(object parameter, [CallerMemberName] string methodName = null)
        {
            return CallProxy(new[] { parameter }, methodName);
        }

        protected object ServerCall(object p1, object p2, [CallerMemberName] string methodName = null)
        {
            return CallProxy(new[] { p1, p2 }, methodName);
        }

        protected object ServerCall(object p1, object p2, object p3, [CallerMemberName] string methodName = null)
        {
            return CallProxy(new[] { p1, p2, p3 }, methodName);
        }

        protected object ServerCall(object p1, object p2, object p3, object p4, [CallerMemberName] string methodName = null)
        {
            return CallProxy(new[] { p1, p2, p3, p4 }, methodName);
        }
        protected object ServerCall(object p1, object p2, object p3, object p4, object p5, [CallerMemberName] string methodName = null)
        {
            return CallProxy(new[] { p1, p2, p3, p4, p5 }, methodName);
        }

        private object CallProxy(object[] parameters, string methodName)
        {
            // Each parameter is serialized separately, giving one DataType and Data pair per
            // argument.
            var reply = _clientProxy.Call(new MessageParameter(_interfaceName, methodName,
                parameters.Select(SerializationManager.SerializeCommunicationPoco).ToArray())
            );

            return reply.IsEmpty ? null : DeserializeServerReply(reply);
        }

        private object DeserializeServerReply(MessageData reply)
        {
            if (reply.IsEmpty)
            {
                return null;
            }

            // When DataType names a list, this yields the item type name used to resolve the
            // element type. Otherwise it is null and the reply is a single object.
            var listType = ReflectionManager.GetGenericListArgType(reply.DataType);
            if (listType == null)
            {
                var type = _clientProxy.CommunicationPocoManager.GetCommunicationPocoType(reply.DataType);
                return SerializationManager.DeserializeCommunicationPoco(reply.Data, type);
            }

            var itemType = _clientProxy.CommunicationPocoManager.GetCommunicationPocoType(listType);

            // The element type is known only at runtime, so the generic
            // DeserializeCommunicationPocoList<T> is closed over it by reflection and invoked as a
            // static method.
            var methodInfo = typeof(SerializationManager).GetMethod(
                nameof(SerializationManager.DeserializeCommunicationPocoList));

            var generic = methodInfo.MakeGenericMethod(itemType);
            return generic.Invoke(null, new object[] { reply.Data });
        }
        #endregion

        private void ClientProxyOnMessageReceived(MessageParameter messageParameter)
        {
            // Every module sees every notification, and those for other interfaces are skipped.
            if (messageParameter.InterfaceName != _interfaceName)
            {
                TraceManager.DebugTrace(
                    $"Message {messageParameter.InterfaceName}.{messageParameter.MethodName} ignored by {_interfaceName} implementation.");
                return;
            }

            if (_eventInvocators == null)
            {
                TraceManager.DebugTrace(
                    "There is no event binding for interface " + _interfaceName + ". To get notifications from server, the method BindEvents must be called after event subscriptions.");
                return;
            }

            if (_eventInvocators.TryGetValue(messageParameter.MethodName, out var eventInvocator))
            {
                // Notifications carry at most one payload. None invokes the handlers with null,
                // one is deserialized by its type name, and more throws.
                if (messageParameter.CallData == null || messageParameter.CallData.Length == 0)
                {
                    eventInvocator.InvokeEvents(null);
                }
                else if (messageParameter.CallData.Length > 1)
                {
                    throw new Exception($"Only one parameter is allowed for notifications Server -> Clients.\r\n{messageParameter}");
                }
                else
                {
                    var type = _clientProxy.CommunicationPocoManager.GetCommunicationPocoType(messageParameter.CallData[0].DataType);
                    var deserializedData = SerializationManager.DeserializeCommunicationPoco(messageParameter.CallData[0].Data, type);
                    eventInvocator.InvokeEvents(deserializedData);
                }

                return;
            }

            // Unknown event names are only traced, not treated as errors.
            TraceManager.DebugTrace("No handler found for message: " + messageParameter);
        }
    }
}
