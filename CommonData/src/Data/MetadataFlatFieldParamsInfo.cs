/*
 * Holds flat-field calibration parameters and writes them as XMP element lines for
 * ImageFlatFieldMetaData.
 */
namespace CommonData.Data
{
    public class MetadataFlatFieldParamsInfo
    {
        public int NumberImages { get; set; }

        public int RadiusGaussianFilter { get; set; }

        public string Fluofoil { get; set; }

        public float SaturatedPixelRatio { get; set; }

        public float CVHomogeneity { get; set; }

        /// <summary>
        /// NumberImages and Fluofoil use fixed element names while the rest use nameof, so renaming
        /// those other properties changes their written tag; numbers follow the current culture's
        /// formatting.
        /// </summary>
        public override string ToString()
        {
            return $"\t\t\t<QX700:FlatFieldNumberImages>{NumberImages}</QX700:FlatFieldNumberImages>\r\n" +
                        $"\t\t\t<QX700:{nameof(RadiusGaussianFilter)}>{RadiusGaussianFilter}</QX700:{nameof(RadiusGaussianFilter)}>\r\n" +
                        $"\t\t\t<QX700:FluoFoil>{Fluofoil}</QX700:FluoFoil>\r\n" +
                        $"\t\t\t<QX700:{nameof(SaturatedPixelRatio)}>{SaturatedPixelRatio}</QX700:{nameof(SaturatedPixelRatio)}>\r\n" +
                        $"\t\t\t<QX700:{nameof(CVHomogeneity)}>{CVHomogeneity}</QX700:{nameof(CVHomogeneity)}>\r\n";
        }
    }
}
