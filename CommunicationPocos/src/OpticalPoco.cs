using System.Collections.Generic;
using CommonData.EnumTypes;
using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// Optical informations.
    /// </summary>
    public class OpticalPoco : ICommunicationPoco
    {
        /// <summary>
        ///  Module status.
        /// </summary>
        public ModuleStatus Status { get; set; }
        /// <summary>
        /// True if camera is connected, false otherwise.
        /// </summary>
        public bool IsCameraConnected { get; set; }
        /// <summary>
        /// The camera serial number as string.
        /// </summary>
        public string CameraSerialNumber { get; set; }
        /// <summary>
        /// The current camera information
        /// </summary>
        /// <remarks>Because we need to serialize the informations here, the value CameraInfos as been changed for type CameraBoardPropertiesPoco instead of CameraBoardProperties.</remarks>
        public List<CameraBoardPropertiesPoco>  CameraInfos { get; set; }
        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // CameraInfos is a list of POCOs so the board details can be serialized in this JSON.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // Returns a new OpticalPoco with the board list rebuilt.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
