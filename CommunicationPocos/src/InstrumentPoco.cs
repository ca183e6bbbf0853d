using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using CommonDataEnumTypes;

namespace CommunicationPocos
{
    /// <summary>
    /// hold informations about instrusment state and thermocycler id
    /// </summary>
    public class InstrumentPoco : ICommunicationPoco
    {
        /// <summary>
        /// instrument serial number
        /// </summary>
        public string SerialNumber { get; set; } = null;
        /// <summary>
        /// instrusment global state
        /// </summary>
        public InstrumentState InstrumentState { get; set; }
        /// <summary>
        /// instrusment mode
        /// </summary>
        public InstrumentMode InstrumentMode { get; set; }
        /// <summary>
        /// Instrument shutdown state
        /// </summary>
        public ShutdownState ShutdownState { get; set; }
        /// <summary>
        /// current thermocycler id disabled
        /// </summary>
        public ThermoID? CurrentDisabledThermocycler { get; set; }
        /// <summary>
        /// ThermoID disabled at start
        /// </summary>
        public ThermoID? DisabledThermocyclerInDB { get; set; }

        /// <summary>
        /// Serialize this instance into a string
        /// </summary>
        public string Serialize()
        {
            // SerialNumber starts as null and is sent as null until set; null thermocycler ids
            // mean none is disabled.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        ///  Deserialize a string from the serialization of this instance
        /// </summary>
        /// <param name="value"></param>
        public object Deserialize(string value)
        {
            // Returns a new InstrumentPoco read from the JSON.
            return SerializationManager.Deserialize(value,GetType());
        }
    }
}
