/*
 * Metadata variant for autofocus images: it adds a focus parameter section, which the overridden
 * setter fills and ToString writes after the LED section.
 */
namespace CommonData.Data
{
    using Interfaces;
    public class ImageFocusMetadata:GenericMetadata
    {
        public MetadataFocusParamsInfo MetadataFocusParams { get; set; }
        public override string ToString()
        {
            return $"{HeaderMetadata}{MetadataInstrument}{MetadataCameraInfo}{MetadataLedInfo}{MetadataFocusParams}{BottomMetadata}";
        }

        public ImageFocusMetadata(IMetaDataInstrument metaDatasGenerator) : base(metaDatasGenerator)
        {
            MetadataFocusParams = new MetadataFocusParamsInfo();
        }

        public override void SetMetadataFocusParams(float ZFocus, int xROI, int yROI, int widthROI, int heightROI,
            int radiusFilter, float ZRange, int numberImages)
        {
            if (MetadataFocusParams == null)
            {
                return;
            }
            MetadataFocusParams.ZFocus = ZFocus;
            MetadataFocusParams.RadiusGaussianFilter = radiusFilter;
            // ROI is flattened to text; for example x 10, y 20, width 100, height 50 gives "10,
            // 20, 100, 50 " with a trailing space.
            MetadataFocusParams.ROI = $"{xROI}, {yROI}, {widthROI}, {heightROI} ";
            MetadataFocusParams.ZRange = ZRange;
            // The numberImages argument lands in ImageCaptureNumber.
            MetadataFocusParams.ImageCaptureNumber = numberImages;
        }
    }
}
