using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using CommonDataEnumTypes;
using GalvoTro.Tracer.Listener.Traces;

namespace CommunicationPocos
{
    /// <summary>
    /// Carries a batch of queued trace entries in one transfer.
    /// </summary>
    public class LogHandlerPoco : ICommunicationPoco
    {
        /// <summary>
        /// The whole batch goes into one JSON string.
        /// </summary>
        public TraceDataCommunication[] TraceDataCommunication { get; set; }  // List of logs from the queue

        
        /// <summary>
        /// Serialize this instance into a string
        /// </summary>
        public string Serialize()
        {
            // A null array is sent as null rather than as an empty batch.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserialize a string from the serialization of this instance
        /// </summary>
        /// <param name="value"></param>
        public object Deserialize(string value)
        {
            // Returns a new LogHandlerPoco.
            return SerializationManager.Deserialize(value,GetType());
        }
    }
}
