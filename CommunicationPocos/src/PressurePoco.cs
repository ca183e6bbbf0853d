using CommonData.Managers.XMLParser;
using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    ///  hold Pressure module informations.
    /// </summary>
    public class PressurePoco : ICommunicationPoco
    {
        /// <summary>
        /// Pressure module status.
        /// </summary>
        public ModuleStatus Status { get; set; }
        /// <summary>
        /// Pressure module version.
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Pressure cycle informations.
        /// </summary>
        public PressureCycle Pressurecycle { get; set; }
        /// <summary>
        /// Default tank pressure value.
        /// </summary>
        public ushort DefaultPressureTank { get; set; }
        /// <summary>
        /// Maximum tank pressure value.
        /// </summary>
        public ushort MaxPressureTank { get; set; }
        /// <summary>
        /// Default thermocycler pressure value.
        /// </summary>
        public ushort DefaultPressureThermocycler { get; set; }
        /// <summary>
        /// Maximum therrmocycler pressure value.
        /// </summary>
        public ushort MaxPressureThermocycler { get; set; }
        /// <summary>
        /// Default thermocycler slope value.
        /// </summary>
        public float DefaultSlopeThermocycler { get; set; }
        /// <summary>
        ///  Lid lock timeout before send cde in ms.
        /// </summary>
        public int LidLockTimeoutAfterSendCde { get; set; }
        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // Pressurecycle is nested and serialized inside this object; default and maximum
            // pressures are unsigned 16-bit values.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // Returns a new PressurePoco; nothing checks that defaults stay below their maximums.
            return SerializationManager.Deserialize(value,GetType());
        }
    }
}
