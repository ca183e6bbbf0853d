using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using CommonDataEnumTypes;
using CommonException.Data;

namespace CommunicationPocos
{
    /// <summary>
    ///  hold robotic command status information
    /// </summary>
    public class RoboticCmdPoco: ICommunicationPoco
    {
        /// <summary>
        /// Id Execution command
        /// </summary>
        public uint IdCmd { get; set; }
        
        /// <summary>
        ///  Status command
        /// </summary>
        public RoboticStatusCmd StatusCmd { get; set; }

        /// <summary>
        /// Message error
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Error code.
        /// </summary>
        public ErrorCodes ErrorCode { get; set; }
        
        /// <summary>
        /// Serialize this instance into a string
        /// </summary>
        public string Serialize()
        {
            // IdCmd identifies which execution this status belongs to; ErrorMessage may be null.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserialize a string from the serialization of this instance
        /// </summary>
        /// <param name="value"></param>
        public object Deserialize(string value)
        {
            // Returns a new RoboticCmdPoco read from the JSON.
            return SerializationManager.Deserialize(value,GetType());
        }
    }
}
