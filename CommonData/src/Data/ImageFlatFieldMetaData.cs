/*
 * Metadata variant for flat-field images: it adds a flat-field parameter section, fills it through
 * the overridden setter and writes it after the LED section.
 */
using CommonData.Interfaces;

namespace CommonData.Data
{
    public class ImageFlatFieldMetaData:GenericMetadata
    {
        public MetadataFlatFieldParamsInfo MetadataFlatFieldParams { get; set; }
        public override string ToString()
        {
            return $"{HeaderMetadata}{MetadataInstrument}{MetadataCameraInfo}{MetadataLedInfo}{MetadataFlatFieldParams}{BottomMetadata}";
        }

        /// <summary>
        /// The base constructor runs first, so header, footer and instrument info exist before the
        /// flat-field section is created.
        /// </summary>
        public ImageFlatFieldMetaData(IMetaDataInstrument metaDatasGenerator) : base(metaDatasGenerator)
        {
            MetadataFlatFieldParams = new MetadataFlatFieldParamsInfo();
        }

        /// <summary>
        /// The saturatedPixelsMinMax argument is stored as SaturatedPixelRatio.
        /// </summary>
        public override void SetMetadataFlatFieldParams(int numberimages, int radiusFilter, string fluofoil, float saturatedPixelsMinMax, float cvHomogeneity)
        {
            if (MetadataFlatFieldParams == null)
            {
                return;
            }
            MetadataFlatFieldParams.NumberImages = numberimages;
            MetadataFlatFieldParams.RadiusGaussianFilter = radiusFilter;
            MetadataFlatFieldParams.Fluofoil = fluofoil;
            MetadataFlatFieldParams.SaturatedPixelRatio = saturatedPixelsMinMax;
            MetadataFlatFieldParams.CVHomogeneity = cvHomogeneity;
        }
    }
}
