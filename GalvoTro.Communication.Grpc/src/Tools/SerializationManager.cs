/*
 * Converts values to and from the text carried in MessageData. Enums and types that JsonHelper
 * calls serializable go straight through Newtonsoft.Json. ICommunicationPoco instances use their
 * own Serialize and Deserialize. Enumerables of them are wrapped in a CommunicationPocoList and
 * JSON-encoded, and DeserializeCommunicationPocoList reverses this. DataType is always
 * Type.ToString(), the key CommunicationPocoManager resolves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GalvoTro.Communication.Grpc.Shared;

namespace GalvoTro.Communication.Grpc.Tools
{
    public static class SerializationManager
    {
        public static object DeserializeCommunicationPoco(string data, Type targetType)
        {
            TraceManager.DebugTrace($"Deserializing type {targetType} with data:\r\n{data}");

            if (targetType.IsEnum || JsonHelper.IsTypeSerializable(targetType.ToString()))
            {
                return Deserialize(data, targetType);
            }

            // Create message representation from string and MessageType
            if (Activator.CreateInstance(targetType) is ICommunicationPoco returnValue)
            {
                return returnValue.Deserialize(data);
            }

            var errorMessage = $"The type {targetType} does not implement ICommunicationPoco.";
            Trace.TraceError(errorMessage);
            throw new Exception(errorMessage);
        }

        public static List<T> DeserializeCommunicationPocoList<T>(string data)
        {
            var type = typeof(T);
            TraceManager.DebugTrace($"Deserializing type {type} with data:\r\n{data}");
            try
            {
                var communicationPocoList = (CommunicationPocoList)Deserialize(data, typeof(CommunicationPocoList));
                var enumerableList = communicationPocoList.DeserializeContent(type);
                // Cast fails if an element is not a T; any failure is rethrown with the original
                // as the inner exception.
                return enumerableList.Cast<T>().ToList();
            }
            catch (Exception e)
            {
                var errorMessage = $"Error occurred while deserializing type List<{type}>";
                Trace.TraceError(errorMessage);
                throw new Exception(errorMessage, e);
            }
        }

        public static MessageData SerializeCommunicationPoco(object data)
        {
            // Null input yields null rather than an empty MessageData.
            if (data == null)
            {
                return null;
            }

            var type = data.GetType();
            TraceManager.DebugTrace($"Serializing type {type} with data:\r\n{data}");

            // Checked before the ICommunicationPoco cases, so JSON wins for any type that matches
            // both.
            if (type.IsEnum || JsonHelper.IsTypeSerializable(type.ToString()))
            {
                return new MessageData(type.ToString(), Serialize(data));
            }

            if (data is ICommunicationPoco comPoco)
            {
                return new MessageData(type.ToString(), comPoco.Serialize());
            }

            // DataType records the runtime collection type, e.g. a List<Foo> gives
            // "System.Collections.Generic.List`1[Ns.Foo]". Reading it back relies on the caller
            // supplying T.
            if (data is IEnumerable<ICommunicationPoco> comPocoList)
            {
                var dataList = new CommunicationPocoList(comPocoList);
                return new MessageData(type.ToString(), Serialize(dataList));
            }

            var errorMessage =
                $"Cannot serialize type {type} to MessageData. Should be enum, primitive type or ICommunicationPoco instance.";
            Trace.TraceError(errorMessage);
            throw new Exception(errorMessage);
        }

        public static object Deserialize(string value, Type targeType)
        {
            TraceManager.DebugTrace($"Using JsonConvert to deserialize type {targeType} with data:\r\n{value}");

            return Newtonsoft.Json.JsonConvert.DeserializeObject(value, targeType);
        }

        public static string Serialize(object data)
        {
            TraceManager.DebugTrace($"Using JsonConvert to serialize type {data.GetType()} with data:\r\n{data}");

            return Newtonsoft.Json.JsonConvert.SerializeObject(data);
        }
    }
}
