using System;
using System.Collections.Generic;
using CommonData.Data;
using CommonData.EnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// An NCT with the chips on it and its insertion status and time.
    /// </summary>
    public class NCTPoco : ICommunicationPoco
    {
        /// <summary>
        /// List of chips associated with the NCT
        /// </summary>
        public List<string> ChipsList { get; set; }
        /// <summary>
        /// The NCT's ID
        /// </summary>
        public string NCT_ID { get; set; }
        /// <summary>
        /// NCT insertion status
        /// </summary>
        public NctInsertionStatus NctStatus { get; set; }
        
        /// <summary>
        /// Insertion time of the NCT
        /// </summary>
        public DateTime? InsertionTime { get; set; }


        /// <summary>
        /// Serialize this instance into a string
        /// </summary>
        public string Serialize()
        {
            // InsertionTime is null until the NCT has been inserted.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// Deserialize a string from the serialization of this instance
        /// </summary>
        /// <param name="value"></param>
        public object Deserialize(string value)
        {
            // Returns a new NCTPoco; ChipsList may come back null.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
