using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// hootls pressure valves ADC board informations.
    /// </summary>
    public class PressureValvesPoco : ICommunicationPoco
    {
        /// <summary>
        ///  thermo id.
        /// </summary>
        public ThermoID thermo { get; set; }

        /// <summary>
        ///  pressure valves ADC board slope value.
        /// </summary>
        public float PressureValvesADCSlopeBoard { get; set; }
        /// <summary>
        /// pressure valves ADC board offset value.
        /// </summary>
        public float PressureValvesADCOffsetBoard { get; set; }
        /// <summary>
        /// pressure valves DAC board value.
        /// </summary>
        public ushort PressureValvesDACBoard { get; set; }
        /// <summary>
        /// pressure valve ADC parameter slope value.
        /// </summary>
        public float PressureValvesADCSlopeParameter { get; set; }
        /// <summary>
        /// pressure valve ADC parameter offset value.
        /// </summary>
        public float PressureValvesADCOffsetParameter { get; set; }
        /// <summary>
        /// pressure valves DAC parameter.
        /// </summary>
        public ushort PressureValvesDACParameter { get; set; }

        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // Both board and parameter values are sent together, so the receiver can compare them.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // Returns a new PressureValvesPoco read from the JSON.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
