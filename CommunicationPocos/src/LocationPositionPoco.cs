using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// Informations on robotic location and position
    /// </summary>
    public class LocationPositionPoco: ICommunicationPoco
    {
        /// <summary>
        /// location on NCT base on robotic cordinaties
        /// </summary>
        public (float x, float y, float z) SelectedLocationPosition { get; set; }
        /// <summary>
        /// current robot position in robotic cordinaties
        /// </summary>
        public (float x, float y, float z) CurrentRobotPosition { get; set; }

        /// <summary>
        /// Serialize this instance into a string
        /// </summary>
        public string Serialize()
        {
            // The value tuples must be supported by the serializer, since their named fields are
            // otherwise lost in the JSON.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserialize a string from the serialization of this instance
        /// </summary>
        /// <param name="value"></param>
        public object Deserialize(string value)
        {
            // Returns a new LocationPositionPoco read from the JSON.
            return SerializationManager.Deserialize(value,GetType());
        }
    }
}
