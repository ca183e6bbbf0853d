using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// Hold thermocycler temperature sensor offset.
    /// </summary>
    public class OffsetTCPoco : ICommunicationPoco
    {
        /// <summary>
        /// Value of offset.
        /// </summary>
        public float[] Values { get; set; }


        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // Values is sent as a float array of whatever length it has.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // Returns a new OffsetTCPoco; nothing checks the array length.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
