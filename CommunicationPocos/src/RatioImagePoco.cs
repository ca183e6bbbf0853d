using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using CommonData.Data;

namespace CommunicationPocos
{
    /// <summary>
    /// Image calibration test result.
    /// </summary>
    public class RatioImagePoco : ICommunicationPoco
    {
        /// <summary>
        ///  Image Ratio.
        /// </summary>
        public float Ratio { get; set; }
        /// <summary>
        /// True if Ratio accepted, else false.
        /// </summary>
        public bool IsRatioAccepted { get; set; }
        /// <summary>
        ///  Image taken for calibration test.
        /// </summary>
        public RawImage<byte> CapturedImage { get; set; }
        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // The captured image is embedded, so the JSON size grows with the image.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // Returns a new RatioImagePoco read from the JSON.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
