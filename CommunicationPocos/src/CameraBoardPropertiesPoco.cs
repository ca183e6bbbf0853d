using CommonData.EnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// This class holds the name (<cref name="Name"/>), the firmware version (<cref name="Version"/>) and expected firmware version (<cref name="ExpectedVersion"/>) of a camera's board.
    /// </summary>
    public class CameraBoardPropertiesPoco : ICommunicationPoco
    {
        /// <summary>
        /// ID of a target board.
        /// </summary>
        public CameraInfosID InfoID { get; set; }
        /// <summary>
        /// Name of a camera's board of interest. ( Example Lamp CPU-2.043.653 Rev 3 )
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Current firmware version of the board of interest,  ( Example 5.1.0.0)
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Expected firmware version of camera's board of interest. ( Example 4.9.0.0) or Invalid if not found.
        /// </summary>
        public string ExpectedVersion { get; set; }

        /// <summary>
        /// Serialized instance.
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // ExpectedVersion may hold the text Invalid rather than a version, so readers must not
            // parse it as a version blindly.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // Uses GetType() so the JSON is read back as this exact class; the receiving side must
            // use the same type.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
