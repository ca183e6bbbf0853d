using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// Hold camera status informations.
    /// </summary>
    public class CameraParametersPoco : ICommunicationPoco
    {
        /// <summary>
        ///  Exposure value.
        /// </summary>
        public double Exposure { get; set; }
        /// <summary>
        ///  Minimum exposure value.
        /// </summary>
        public double ExposureMin { get; set; }

        /// <summary>
        ///  Maximum exposure value.
        /// </summary>
        public double ExposureMax { get; set; }

        /// <summary>
        ///  Gain value.
        /// </summary>
        public int Gain { get; set; }

        /// <summary>
        ///  Minimum gain value.
        /// </summary>
        public int GainMin { get; set; }

        /// <summary>
        ///  Maximum gain value.
        /// </summary>
        public int GainMax { get; set; }

        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // Min and max values travel alongside the current values so the receiver can check or
            // clamp them without another request.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // Returns a fresh instance; nothing here checks that Exposure or Gain lie between
            // their min and max.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
