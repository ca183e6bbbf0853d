using System.Collections.Generic;
using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// Per-LED settings stored as values inside LedsFeaturesPoco; it does not serialize on its own.
    /// </summary>
    public class LedFeaturesPoco
    {
        public string ColorDescription { get; set; }

        /// <summary>
        /// Current must not exceed MaxCurrent; both are unsigned 16-bit values.
        /// </summary>
        public ushort Current { get; set; }

        public ushort MaxCurrent { get; set; }

        /// <summary>
        /// Scan Z offset used for this LED.
        /// </summary>
        public float ZOffsetScan { get; set; }

    }

    /// <summary>
    /// poco of necessary features for init optical modules
    /// </summary>
    public class LedsFeaturesPoco : ICommunicationPoco
    {
        /// <summary>
        /// Dictionary which contains display name and current led for each led id
        /// </summary>
        public Dictionary<FlashLedsID, LedFeaturesPoco> LedsIdFeatures = new Dictionary<FlashLedsID, LedFeaturesPoco>();

        /// <summary>
        /// method to serialize this into a string
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // LedsIdFeatures is a public field keyed by enum, so the serializer must include
            // fields and enum keys.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// deserialize a serialized object of this type
        /// </summary>
        public object Deserialize(string value)
        {
            // The dictionary starts empty, so an instance with no LEDs sends an empty map, not
            // null.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
