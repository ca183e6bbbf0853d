namespace CommonData.Data
{
    /// <summary>
    /// Class to retrieve the MetadataChipInfo
    /// </summary>
    public class MetadataChipInfo
    {
        /// <summary>
        ///     Job id
        /// </summary>
        public string JobID { get; set; }

        /// <summary>
        ///     Chip id
        /// </summary>
        public string ChipID { get; set; }

        /// <summary>
        ///     Tile id
        /// </summary>
        public string TileID { get; set; }

        /// <summary>
        ///     Chamber id
        /// </summary>
        public string ChamberID { get; set; }

        /// <summary>
        /// All element names come from nameof, so renaming a property renames the XMP element.
        /// Values are inserted without escaping.
        /// </summary>
        public override string ToString()
        {
            return $"\t\t\t<QX700:{nameof(JobID)}>{JobID}</QX700:{nameof(JobID)}>\r\n" +
                $"\t\t\t<QX700:{nameof(ChipID)}>{ChipID}</QX700:{nameof(ChipID)}>\r\n" + 
                $"\t\t\t<QX700:{nameof(TileID)}>{TileID}</QX700:{nameof(TileID)}>\r\n" +
                $"\t\t\t<QX700:{nameof(ChamberID)}>{ChamberID}</QX700:{nameof(ChamberID)}>\r\n";
        }
    }
}
