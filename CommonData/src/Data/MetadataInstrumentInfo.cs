namespace CommonData.Data
{
    /// <summary>
    /// Class to retrieve the Instrument info
    /// </summary>
    public class MetadataInstrumentInfo
    {
        /// <summary>
        ///     Software version
        /// </summary>
        public string SoftwareVersion { get; set; }

        /// <summary>
        ///     Instrument serial number
        /// </summary>
        public string InstrumentSerialNumber { get; set; }

        /// <summary>
        /// Emits two XMP child elements under the QX700 prefix, each on its own tab-indented line;
        /// values are inserted as-is, with no XML escaping.
        /// </summary>
        public override string ToString()
        {
            return $"\t\t\t<QX700:{nameof(SoftwareVersion)}>{SoftwareVersion}</QX700:{nameof(SoftwareVersion)}>\r\n" +
                   $"\t\t\t<QX700:{nameof(InstrumentSerialNumber)}>{InstrumentSerialNumber}</QX700:{nameof(InstrumentSerialNumber)}>\r\n";
        }
    }
}
