using System.Collections.Generic;
using System.Xml.Serialization;
using CommonDataEnumTypes;

namespace CommonData.Managers.XMLParser
{
    /// <summary>
    /// Class containing the different configurations of the ScanningForm.
    /// </summary>
    public class ScanningForm
    {
        /// <summary>
        /// List of Channels containing exposure time values and LEDs id.
        /// </summary>
        public List<Channel> Channels { get; set; }
    }

    public class Channel
    {
        /// <summary>
        /// ID of the LED.
        /// </summary>
        [XmlAttribute("IlluminationID")]
        public FlashLedsID IlluminationID { get; set; }

        /// <summary>
        /// Exposure time.
        /// </summary>
        [XmlAttribute("ExposureTime")]
        public int ExposureTime { get; set; }
    }
}
