using CommonData.EnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// This class holds  the board name (<cref name="BoardName"/>), the firmware version (<cref name="FirmwareVersion"/>) and expected firmware version (<cref name="ExpectedFirmwareVersion"/>) of a electronic board.
    /// </summary>
    public class ElecBoardPropertiesPoco : ICommunicationPoco
    {
        /// <summary>
        /// Name of firmware Example  Thermocycler Electronic CPU-2.041.708 Rev.4
        /// </summary>
        public string BoardName { get; set; }
        /// <summary>
        /// Current firmware version (Example 4.9.0.0)
        /// </summary>
        public string FirmwareVersion { get; set; }
        /// <summary>
        /// Expected firmware version (Example 4.9.0.0) or Invalid if not found.
        /// </summary>
        public string ExpectedFirmwareVersion { get; set; }

        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // ExpectedFirmwareVersion may be the text Invalid when no expected version was found,
            // so compare it with care.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // Returns a new instance rebuilt from the JSON.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
