using System.Collections.Generic;

using CommonData.Data;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// This class holds an image coordinates in a captured chamber (<cref name="X_Tile"/> , <cref name="Y_Tile"/>) .
    /// </summary>
    public class ChamberImageInformationPoco : ICommunicationPoco
    {
        /// <summary>
        /// JobID of the current job.
        /// </summary>
        public string JobID{ get; set; }
        /// <summary>
        /// ChipID of the current capture chip.
        /// </summary>
        public string ChipID { get; set; }
        /// <summary>
        /// ChamberID of the current capture chamber.
        /// </summary>
        public string ChamberID { get; set; }
        /// <summary>
        /// List (ordered) of optical channels captured during the open chip captive removal process.
        /// </summary>
        public List<string> OpticalChannels { get; set; }
        /// <summary>
        /// X coordinate of the current tile.
        /// </summary>
        public int X_Tile { get; set; }
        /// <summary>
        /// Y coordinate of the current tile.
        /// </summary>
        public int Y_Tile { get; set; }
        
        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // OpticalChannels keeps its list order through JSON, which matters because the list is
            // described as ordered.
            return SerializationManager.Deserialize(value, GetType());
        }
        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // A null OpticalChannels list is serialized as it stands; receivers must allow for it.
            return SerializationManager.Serialize(this);
        }
    }
}
