/*
 * Metadata variant for chip scan images: it adds a chip identity section that the overridden
 * SetMetadataChipInfo fills.
 */
using CommonData.Interfaces;

namespace CommonData.Data
{
    public class ImageScanChipMetaData: GenericMetadata
    {
        public MetadataChipInfo MetadataChipInfo { get; set; }

        public override string ToString()
        {
            // Unlike the base class and the other variants, this output includes the robotic
            // position section, and chip info follows instrument info.
            return $"{HeaderMetadata}{MetadataInstrument}{MetadataChipInfo}{MetadataCameraInfo}{MetadataLedInfo}{MetadataRoboticPosition}{BottomMetadata}";
        }

        public ImageScanChipMetaData(IMetaDataInstrument metaDatasGenerator) : base(metaDatasGenerator)
        {
            MetadataChipInfo = new MetadataChipInfo();
        }

        public override void SetMetadataChipInfo(string chipId, string chamberId, string tileId, string jobId)
        {
            if (MetadataChipInfo == null)
            {
                return;
            }
            MetadataChipInfo.ChipID = chipId;
            MetadataChipInfo.ChamberID = chamberId;
            MetadataChipInfo.TileID = tileId;
            MetadataChipInfo.JobID = jobId;
        }
    }
}
