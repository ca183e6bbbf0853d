using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using CommonDataEnumTypes;

namespace CommunicationPocos
{
    /// <summary>
    /// hold pid sensor temnperature value and pid set point value
    /// </summary>
    public class PIDPoco : ICommunicationPoco
    {
        /// <summary>
        ///  the PID temperature value
        /// </summary>
        public float TemperaturePID { get; set; }
        /// <summary>
        /// The PID temperature set point
        /// </summary>
        public float TemperaturSetPointPID { get; set; }

        /// <summary>
        /// PWM value regulated by PID
        /// </summary>
        public ushort PWM { get; set; }

        /// <summary>
        ///  indicating state of peltier
        /// </summary>
        public PeltierStatus PeltierStatus { get; set; }
        
        /// <summary>
        /// true if thermolfuse is in fault
        /// </summary>
        public bool ThermalFuseInFault { get; set; }
        
        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // The set point is sent alongside the measured temperature, so the receiver can
            // compare them.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // Returns a new PIDPoco read from the JSON.
            return SerializationManager.Deserialize(value,GetType());
        }
    }
}
