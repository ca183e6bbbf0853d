using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// Carries each processing step's content as raw strings plus a chamber bit mask, one bit per
    /// chamber to scan.
    /// </summary>
    public class ChipAndProcessingsPoco: ICommunicationPoco
    {
        /// <summary>
        /// ChipID of the current chip.
        /// </summary>
        public string ChipID { get; set; }
        /// <summary>
        /// JobID of the current job.
        /// </summary>
        public string JobID { get; set; }
        /// <summary>
        /// Partition content as string.
        /// </summary>
        public string PartitionContent { get; set; }
        /// <summary>
        /// Thermocycle content as string.
        /// </summary>
        public string ThermocycleContent { get; set; }
        /// <summary>
        /// Release content as string.
        /// </summary>
        public string ReleaseContent { get; set; }
        /// <summary>
        /// Scan content as string.
        /// </summary>
        public string ScanContent { get; set; }
        /// <summary>
        /// Bit mask of chambers where scan is requested.
        /// </summary>
        public int ChambersMaskToScan { get; set; }

        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // The content strings are embedded as JSON string values, so any special characters in
            // them are escaped.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // Returns a new instance; ChambersMaskToScan of zero means no bit is set.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
