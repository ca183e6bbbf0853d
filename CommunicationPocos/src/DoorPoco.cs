using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using CommonDataEnumTypes;

namespace CommunicationPocos
{
    /// <summary>
    /// hold informations about instrument door status
    /// </summary>
    public class DoorPoco: ICommunicationPoco
    {
        /// <summary>
        ///  instrument door status
        /// </summary>
        public DoorStatus DoorStatus { get; set; }

        /// <summary>
        /// Serialize this instance into a string
        /// </summary>
        public string Serialize()
        {
            // Only the door status enum is sent.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        ///  Deserialize a string from the serialization of this instance
        /// </summary>
        /// <param name="value"></param>
        public object Deserialize(string value)
        {
            // Returns a new DoorPoco read from the JSON.
            return SerializationManager.Deserialize(value,GetType());
        }
    }
}
