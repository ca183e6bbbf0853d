/*
 * Carries one call's interface and method names and its argument data. ReplyData is a settable
 * slot that the handler fills; GenericServerImpl builds the parameter, raises it through
 * MessageForServer and reads ReplyData back.
 */
using System.Text;
using Newtonsoft.Json;

namespace GalvoTro.Communication.Grpc.Shared
{
    /// <summary>
    /// Store data related to communication via GRPC.
    /// </summary>
    public class MessageParameter
    {
        public MessageParameter(string interfaceName, string methodName)
        {
            InterfaceName = interfaceName;
            MethodName = methodName;
        }

        /// <summary>
        /// A null argument leaves CallData null, the same as the two-argument constructor, instead
        /// of an array holding null.
        /// </summary>
        public MessageParameter(string interfaceName, string methodName, MessageData callData)
        {
            InterfaceName = interfaceName;
            MethodName = methodName;
            if (callData != null)
            {
                CallData = new[] { callData };
            }
        }

        /// <summary>
        /// The array is stored as given and may be null.
        /// </summary>
        public MessageParameter(string interfaceName, string methodName, MessageData[] callData)
        {
            InterfaceName = interfaceName;
            MethodName = methodName;
            CallData = callData;
        }

        public string InterfaceName { get; }

        public string MethodName { get; }

        public MessageData[] CallData { get; }

        /// <summary>
        /// Null is treated as a void result when the reply is built.
        /// </summary>
        public MessageData ReplyData { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"MessageParameter:");
            sb.AppendLine($"{nameof(InterfaceName)}: {InterfaceName}");
            sb.AppendLine($"{nameof(MethodName)}: {MethodName}");
            if (CallData != null)
            {
                // Emits one CallData line per element, each with that element's multi-line
                // ToString embedded.
                foreach (var data in CallData)
                {
                    sb.AppendLine($"{nameof(CallData)}: {data}");
                }
            }
            if (ReplyData != null)
            {
                sb.AppendLine($"{nameof(ReplyData)}: {ReplyData}");
            }

            return sb.ToString();
        }
    }
}
