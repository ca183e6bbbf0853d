using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using CommonData.EnumTypes;

namespace CommunicationPocos
{
    /// <summary>
    /// Just the information of an exception.
    /// </summary>
    public class ExceptionPoco : ICommunicationPoco
    {
        /// <summary>
        /// The exception message.
        /// </summary>
        public string Message;

        /// <summary>
        /// The exception title.
        /// </summary>
        public string Title;

        /// <summary>
        /// The exception stack trace.
        /// </summary>
        public string StackTrace;

        /// <summary>
        /// method to serialize this into a string
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // Message, Title and StackTrace are public fields, not properties; the serializer must
            // include fields for these to survive transfer.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// deserialize a serialized object of this type
        /// </summary>
        public object Deserialize(string value)
        {
            // Returns a new ExceptionPoco carrying the text only, not a throwable exception.
            return SerializationManager.Deserialize(value,GetType());
        }
    }
}
