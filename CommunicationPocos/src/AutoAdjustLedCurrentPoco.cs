using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// LED auto adjust current progress informations.
    /// </summary>
    public class AutoAdjustLedCurrentPoco : ICommunicationPoco
    {
        /// <summary>
        ///  Led id.
        /// </summary>
        public FlashLedsID LedId { get; set; }
        /// <summary>
        ///  Current value in mA.
        /// </summary>
        public float CurrentMa { get; set; }
        /// <summary>
        ///  Power value in mW.
        /// </summary>
        public float PowerMw { get; set; }
        /// <summary>
        /// Class first constructor.
        /// </summary>
        public AutoAdjustLedCurrentPoco() { }

        /// <summary>
        /// Current auto adjust step.
        /// </summary>
        public int CurrentStep { get; set; }
        /// <summary>
        /// Number of auto adjust steps.
        /// </summary>
        public int StepCount { get; set; }
        /// <summary>
        /// Setup point value.
        /// </summary>
        public float SetupPoint { get; set; }
        /// <summary>
        /// True if ideal current found, false otherwise.
        /// </summary>
        public bool? CurrentFound { get; set; }

        /// <summary>
        /// Serialize this instance into a string using JSON format.
        /// </summary>
        public string Serialize()
        {
            // The whole object, including every public property, goes through the shared
            // serializer, so a renamed property changes the JSON and breaks readers built on the
            // old name.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserialize a JSON from the serialization of this instance and sets the instance's properties.
        /// </summary>
        /// <param name="value">The JSON serialized object.</param>
        public object Deserialize(string value)
        {
            // Returns a new object of the runtime type rather than filling this instance; callers
            // must cast the result and use it.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
