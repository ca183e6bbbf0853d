using System;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{   
    /// <summary>
    /// Job informations.
    /// </summary>
    public class JobPoco : ICommunicationPoco
    {
        /// <summary>
        /// ID of the Job.
        /// </summary>
        public string JobID { get; set; }
        /// <summary>
        /// Priority of the Job.
        /// </summary>
        public CommonDataEnumTypes.JobPriority Priority { get; set; }
        /// <summary>
        /// Job is in pending.
        /// </summary>
        public bool Pending { get; set; }    
        /// <summary>
        /// Start date of the Job.
        /// </summary>
        public DateTime StartDate { get; set; } 
        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // StartDate is a non-nullable DateTime, so an unset job still sends its default value.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // Returns a new JobPoco; the caller casts it.
            return SerializationManager.Deserialize(value,GetType());
        }
    }
}
