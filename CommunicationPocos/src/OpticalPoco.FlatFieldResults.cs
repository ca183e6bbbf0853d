using CommonData.Data;
using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// Flat field calibration progress informations.
    /// </summary>
    public class FlatFieldCalibrationProgressPoco : ICommunicationPoco
    {
        /// <summary>
        /// Current flat field calibration step.
        /// </summary>
        public int CurrentStep { get; set; }
        /// <summary>
        /// Number of flat field calibration steps.
        /// </summary>
        public int StepCount { get; set; }
        /// <summary>
        /// Number of channel flat field calibration steps.
        /// </summary>
        public int ChannelCalibrationCount { get; set; }
        /// <summary>
        /// LED currently being calibrated.
        /// </summary>
        public string LedInProgress { get; set; }

        /// <summary>
        /// Serialize this instance into a string using JSON format.
        /// </summary>
        public string Serialize()
        {
            // Step counters are sent as they are; nothing enforces CurrentStep not above
            // StepCount.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserialize a JSON from the serialization of this instance and sets the instance's properties.
        /// </summary>
        /// <param name="value">The JSON serialized object.</param>
        public object Deserialize(string value)
        {
            // Returns a new FlatFieldCalibrationProgressPoco.
            return SerializationManager.Deserialize(value, GetType());
        }
    }

    /// <summary>
    /// Flat field new correction informations.
    /// </summary>
    public class FlatFieldNewCorrectionPoco : ICommunicationPoco
    {
        /// <summary>
        /// The acquired image used for calculation.
        /// </summary>
        public RawImage<byte> Image { get; set; }
        /// <summary>
        /// Current flat field calibration LED.
        /// </summary>
        public FlashLedsID Channel { get; set; }
        /// <summary>
        /// When aquiring image, ratio used to improve it.
        /// </summary>
        public float ImageMaxRatio { get; set; }
        /// <summary>
        /// Whether ratio is acceptable or not.
        /// </summary>
        public bool AcceptableRatio { get; set; }
        /// <summary>
        /// Current image average value.
        /// </summary>
        public int ImageAverage { get; set; }
        /// <summary>
        /// Whether average value is acceptable or not.
        /// </summary>
        public bool AcceptableAverageValue { get; set; }
        /// <summary>
        /// Ratio of saturated pixels.
        /// </summary>
        public float SaturatedPixelsRatio { get; set; }
        /// <summary>
        /// Whether saturated pixels ratio is acceptable or not.
        /// </summary>
        public bool AcceptableSaturatedPixelsRatio { get; set; }
        /// <summary>
        /// Image coefficient of variation.
        /// </summary>
        public float CVHomogeneity { get; set; }
        /// <summary>
        /// Whether coefficient of variation is acceptable or not.
        /// </summary>
        public bool AcceptableCVHomogeneity { get; set; }

        /// <summary>
        /// Serialize this instance into a string using JSON format.
        /// </summary>
        public string Serialize()
        {
            // The image is embedded in the JSON along with each measure and its acceptance flag,
            // so the message can be large.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserialize a JSON from the serialization of this instance and sets the instance's properties.
        /// </summary>
        /// <param name="value">The JSON serialized object.</param>
        public object Deserialize(string value)
        {
            // Returns a new FlatFieldNewCorrectionPoco; each acceptance flag is carried as sent,
            // not recomputed here.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
