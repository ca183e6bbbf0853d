using System;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// Carries LED temperature readings, their min and max, and whether camera regulation is on.
    /// </summary>
    public class LedsTempPoco : ICommunicationPoco
    {
        /// <summary>
        /// value of led's  temperature sensor preset with slopeLED and OffssetLEDXX
        /// </summary>
        public float LedsTemperature { get; set; }
        /// <summary>
        /// value of led's temperature sensor with minimum function apply
        /// </summary>
        public float LedsTemperatureMin { get; set; }
        /// <summary>
        /// value of led's temperature sensor with maximum function apply
        /// </summary>
        public float LedsTemperatureMax { get; set; }
        /// <summary>
        /// true if regulation is activated on camera
        /// </summary>
        public bool IsRegulationActive { get; set; }
        /// <summary>
        /// Marked obsolete yet still a public property, so it is still sent in the JSON.
        /// </summary>
        [Obsolete]
        public float PCBTemperature { get; set; }

        /// <summary>
        /// method to serialize this into a string
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // All temperatures are sent as floats.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// deserialize a serialized object of this type
        /// </summary>
        /// <param name="value"></param>
        public object Deserialize(string value)
        {
            // Returns a new LedsTempPoco read from the JSON.
            return SerializationManager.Deserialize(value,GetType());
        }
    }
}
