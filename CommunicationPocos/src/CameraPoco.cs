using CommonData.EnumTypes;
using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// Camera stats.
    /// </summary>
    public class CameraPoco : ICommunicationPoco
    {
        /// <summary>
        /// Camera status.
        /// </summary>
        public ModuleStatus Status { get; set; }
        /// <summary>
        /// True if camera is connected, false otherwise.
        /// </summary>
        public bool IsCameraConnected { get; set; }

        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // Both the module status and the connection flag are sent together in one JSON object.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // A new object is returned; the caller casts it to CameraPoco.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
