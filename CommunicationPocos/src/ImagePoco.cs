using CommonData.Data;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// A poco that hols the communication data to transfer an image.
    /// </summary>
    public class ImagePoco : ICommunicationPoco
    {
        /// <summary>
        /// The image.
        /// </summary>
        public RawImage<byte> CapturedImage { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImagePoco"/> class.
        /// </summary>
        public ImagePoco()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImagePoco"/> class.
        /// </summary>
        public ImagePoco(RawImage<byte> bitmap)
        {
            // Keeps the caller's image reference without copying it.
            CapturedImage = bitmap;
        }

        /// <summary>
        /// Serializes the <see cref="CapturedImage"/> into a JSON string  using <see cref="SerializationManager"/>.
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // The whole image is embedded in the JSON, so the string grows with the image size.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserializes the specified value using the <see cref="SerializationManager"/>.
        /// </summary>
        /// <param name="value">The JSON value to deserialize.</param>
        /// <returns><see cref="CapturedImage"/>.</returns>
        public object Deserialize(string value)
        {
            // The result is a new ImagePoco; read the image from its CapturedImage property.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
