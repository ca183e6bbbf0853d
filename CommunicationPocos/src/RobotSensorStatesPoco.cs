/*
 * Holds X, Y and Z home sensor flags and converts itself to and from a string via
 * SerializationManager.
 */
using CTS = CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    public class RobotSensorStatesPoco : ICommunicationPoco
    {

        public bool XHomeSensor { get; set; }
        public bool YHomeSensor { get; set; }
        public bool ZHomeSensor { get; set; }


        public string Serialize()
            => SerializationManager.Serialize(this);
        /// <summary>
        /// Returns object, so callers must cast the result to RobotSensorStatesPoco.
        /// </summary>
        public object? Deserialize(string value)
            => SerializationManager.Deserialize(value, GetType());
    }
}
