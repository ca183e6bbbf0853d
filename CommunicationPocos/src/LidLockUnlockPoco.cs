using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using CommonDataEnumTypes;

namespace CommunicationPocos
{
    /// <summary>
    ///  hold lid lock and unlock status information
    /// </summary>
    public class LidLockUnlockPoco: ICommunicationPoco
    {
        /// <summary>
        ///  lock status
        /// </summary>
        public LidLockStatus LockStatus { get; set; }
        
        /// <summary>
        ///   unlock status
        /// </summary>
        public LidUnlockStatus UnlockStatus { get; set; }
        /// <summary>
        /// method to serialize this into a string
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // Lock and unlock statuses are sent together as two enums.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// method to deserialize a string from the serialization of this instance
        /// </summary>
        /// <param name="value"></param>
        public object Deserialize(string value)
        {
            // Returns a new LidLockUnlockPoco read from the JSON.
            return SerializationManager.Deserialize(value,GetType());
        }
    }
}
