using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using CommonDataEnumTypes;

namespace CommunicationPocos
{
    /// <summary>
    ///  class hold chip in pinch status information
    /// </summary>
    public class ChipInPinchPoco: ICommunicationPoco
    {
        /// <summary>
        /// chip in pinch status
        /// </summary>
        public bool ChipInPinchState { get; set; }
        /// <summary>
        /// Location on robotic axis
        /// </summary>
        public RoboticLocation? WALocation { get; set; }
        /// <summary>
        /// Serialize this instance into a string
        /// </summary>
        public string Serialize()
        {
            // WALocation is nullable, so its absence is serialized as null rather than a default
            // location.
            return SerializationManager.Serialize(this);
        }
        /// <summary>
        ///  Deserialize a string from the serialization of this instance
        /// </summary>
        /// <param name="value"></param>
        public object Deserialize(string value)
        {
            // Reads the JSON back into a new ChipInPinchPoco.
            return SerializationManager.Deserialize(value,GetType());
        }
    }
}
