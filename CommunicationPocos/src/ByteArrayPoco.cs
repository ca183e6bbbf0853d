using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// A poco that hols the communication data to transfer a byte array.
    /// </summary>
    public class ByteArrayPoco : ICommunicationPoco
    {
        /// <summary>
        /// The byte array container.
        /// </summary>
        public byte[] Array { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteArrayPoco"/> class.
        /// </summary>
        public ByteArrayPoco()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteArrayPoco"/> class.
        /// </summary>
        public ByteArrayPoco(byte[] array)
        {
            // Stores the caller's array reference without copying it, so later changes to that
            // array show in this object.
            Array = array;
        }

        /// <summary>
        /// Serializes the <see cref="Array"/> into a JSON string  using <see cref="SerializationManager"/>.
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // The array is carried inside the object's JSON, so a large buffer produces a
            // correspondingly large string.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserializes the specified value using the <see cref="SerializationManager"/>.
        /// </summary>
        /// <param name="value">The JSON value to deserialize.</param>
        /// <returns><see cref="Array"/>.</returns>
        public object Deserialize(string value)
        {
            // The result is a new ByteArrayPoco, not the bare array; callers read Array from the
            // returned object.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
