using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// LED auto adjust position progress informations.
    /// </summary>
    public class AutoAdjustLedPositionPoco : ICommunicationPoco
    {
        /// <summary>
        ///  Led id.
        /// </summary>
        public FlashLedsID LedId { get; set; }
        /// <summary>
        /// Position value in mm.
        /// </summary>
        public float PositionMm { get; set; }
        /// <summary>
        ///  Power value in mW.
        /// </summary>
        public float PowerMw { get; set; }
        /// <summary>
        /// Current auto adjust step.
        /// </summary>
        public int CurrentStep { get; set; }
        /// <summary>
        /// Number of auto adjust steps.
        /// </summary>
        public int StepCount { get; set; }

        /// <summary>
        /// Serialize this instance into a string using JSON format.
        /// </summary>
        public string Serialize()
        {
            // A renamed property changes the JSON key, so both ends of the transfer must agree on
            // these names.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserialize a JSON from the serialization of this instance and sets the instance's properties.
        /// </summary>
        /// <param name="value">The JSON serialized object.</param>
        public object Deserialize(string value)
        {
            // Deserializes into GetType(), so a subclass round-trips as the subclass; this
            // instance itself is left unchanged.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
