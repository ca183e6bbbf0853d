using System;
using System.Collections.Generic;

using CommonData.Data;
using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace CommunicationPocos
{
    /// <summary>
    /// Licence contents; a null ExpirationDate means the licence never expires.
    /// </summary>
    public class LicensePoco : ICommunicationPoco
    {
        /// <summary>
        /// Copyright
        /// </summary>
        public string Copyright { get; set; }

        /// <summary>
        /// Instrument type
        /// </summary>
        public string InstrumentType { get; set; }

        /// <summary>
        /// Serial number
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Expiration date; NULL means no expiration
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// Thermocyclers Access Right
        /// </summary>
        public LicenseInfo.ThermocyclersAccessRight Thermocyclers { get; set; }

        /// <summary>
        /// Levels in lift count
        /// </summary>
        public int? LevelsInLiftCount { get; set; }

        /// <summary>
        /// List of channels
        /// </summary>
        public List<FlashLedsID> Channels { get; set; }

        /// <summary>
        /// Set of IMF panels
        /// </summary>
        public LicenseInfo.IMFPanel IMFPanels { get; set; }

        /// <summary>
        /// This method serializes this into a string. (ICommunicationPoco)
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // ExpirationDate null must stay null in the JSON so that the no-expiration meaning
            // survives transfer.
            return SerializationManager.Serialize(this);
        }

        /// <summary>
        /// This method deserializes a string into an instance of this type. (ICommunicationPoco)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Deserialize(string value)
        {
            // Returns a new LicensePoco; a null LevelsInLiftCount means no value was given.
            return SerializationManager.Deserialize(value, GetType());
        }
    }
}
