using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    ///  Chip informations.
    /// </summary>
    public class ChipPoco: ICommunicationPoco
    {
        /// <summary>
        /// ChipID of the current chip.
        /// </summary>
        public string ChipID { get; set; }

        /// <summary>
        /// Job informations.
        /// </summary>
        public JobPoco Job { get; set; }
        /// <summary>
        /// Partition cycle content as string.
        /// </summary>
        public string PartitionCycle { get; set; }
        /// <summary>
        /// thermocycle content as string.
        /// </summary>
        public string ThermoCycle { get; set; }

        /// <summary>
        /// Release cycle content as string.
        /// </summary>
        public string ReleaseCycle { get; set; }

        /// <summary>
        /// slot number 
        /// </summary>
        public int SlotNumber { get; set; }

        /// <summary>
        /// position in slot beween 0 and 2, 0 mean left, 1 mean middle, 2 mean right, use only for hybrid and QR Slide
        /// </summary>
        public int PositionOnSlot { get; set; }
        

        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // Job is nested and serialized inside this object; PositionOnSlot is only meaningful
            // between 0 and 2.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // Returns a new ChipPoco with its nested JobPoco rebuilt from the JSON.
            return SerializationManager.Deserialize(value,GetType());
        }
    }
}
