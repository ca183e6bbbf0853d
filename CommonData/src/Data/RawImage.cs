using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace CommonData.Data
{
    /// <summary>
    /// class that describes an acquired image
    /// </summary>
    public class RawImage<T>:IRawImage
    {
        public T[] Image { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        ///     exposure time of the camera when the image was taken
        /// </summary>
        public int Exposure { get; set; }

        /// <summary>
        /// Gain of the camera when the image was taken
        /// </summary>
        public int Gain { get; set; }

        /// <summary>
        ///     led id when the image was taken
        /// </summary>
        public CommonDataEnumTypes.FlashLedsID LedID { get; set; }

        /// <summary>
        ///     led current when the image was taken
        /// </summary>
        public int Current { get; set; }

        /// <summary>
        ///     led voltage when the image was taken
        /// </summary>
        public int Voltage { get; set; }

        /// <summary>
        ///     image time when the image was taken
        /// </summary>
        public DateTime TimeCreationImage { get; set; }


        /// <summary>
        ///     image camera capture duration
        /// </summary>
        public int CaptureDuration { get; set; }


        /// <summary>
        ///     string that contains all metadata of the image
        /// </summary>
        public string MetadataInfo { get; set; }


        /// <summary>
        ///     ledAxisPosition of the led channel when the image was taken
        /// </summary>
        public float LedAxisPosition { get; set; }

        
        /// <summary>
        /// The timestamp defaults to local time at construction; the numeric capture fields start
        /// at zero.
        /// </summary>
        public RawImage(T[] buffer, int width, int height, string metadataInfo = null)
        {
            Image = buffer;
            Width = width;
            Height = height;
            TimeCreationImage = DateTime.Now;
            MetadataInfo = metadataInfo;
            CaptureDuration = 0;
            LedAxisPosition = 0;
            Current = Voltage = Exposure = Gain = 0;
        }

        /// <summary>
        /// get metadata fluorochrome
        /// </summary>
        /// <returns></returns>
        public string GetMetadataChannel()
        {
           return GetMetadataFieldValue("ChannelID");
        }

        /// <summary>
        /// get serial number of the instrument
        /// </summary>
        /// <returns></returns>
        public string GetMetadataInstrumentSerialNumber()
        {
            return GetMetadataFieldValue("InstrumentSerialNumber");
        }

        private static XName GetNode(string node)
        {
            return XName.Get(node, "http://ns.myname.com/qx700/1.0/");
        }

        /// <summary>
        /// Cuts out the first x:xmpmeta element, dropping the xpacket wrapper, and parses it alone.
        /// Returns null when the text is missing or unparsable.
        /// </summary>
        private XElement GetParsedMetadataXml()
        {
            if (MetadataInfo == null)
            {
                return null;
            }

            try
            {
                var xStart = MetadataInfo.IndexOf("<x:xmpmeta");
                var xEnd = MetadataInfo.IndexOf("</x:xmpmeta>") + "</x:xmpmeta>".Length;
                // When the closing tag is missing, IndexOf returns -1, so xEnd equals the tag
                // length minus one, which is usually before xStart.
                if (xStart < 0 || xEnd <= xStart)
                {
                    return null;
                }

                return XElement.Parse(MetadataInfo.Substring(xStart, xEnd - xStart));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an empty string when there is no metadata, it cannot be parsed, or the field is
        /// missing, so callers cannot tell these cases apart.
        /// </summary>
        private string GetMetadataFieldValue(string localName)
        {
            var xDocument = GetParsedMetadataXml();
            if (xDocument == null)
            {
                return string.Empty;
            }

            // The nio namespace is searched first, so its value wins when both namespaces hold the
            // field.
            XNamespace[] candidateNamespaces =
            {
                XNamespace.Get("http://ns.myname.com/nio/1.0/"),
                XNamespace.Get("http://ns.myname.com/qx700/1.0/")
            };

            foreach (var defaultNamespace in candidateNamespaces)
            {
                var element = xDocument.Descendants(defaultNamespace + localName).FirstOrDefault();
                if (element != null)
                {
                    return element.Value;
                }
            }

            return string.Empty;
        }
    }

}
