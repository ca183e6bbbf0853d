/*
 * Holds autofocus parameters and writes them as XMP element lines for ImageFocusMetadata.
 */
namespace CommonData.Data
{
    public class MetadataFocusParamsInfo
    {
        public float ZFocus { get; set; }

        public int RadiusGaussianFilter { get; set; }

        public string ROI { get; set; }

        public int ImageCaptureNumber { get; set; }

        public float ZRange { get; set; }

        public override string ToString()
        {
            // ZFocus is written under a hyphenated tag while the other tags come from nameof; ROI
            // arrives already formatted by ImageFocusMetadata.
            return $"\t\t\t<QX700:Z-Focus>{ZFocus}</QX700:Z-Focus>\r\n" +
                   $"\t\t\t<QX700:{nameof(RadiusGaussianFilter)}>{RadiusGaussianFilter}</QX700:{nameof(RadiusGaussianFilter)}>\r\n" +
                   $"\t\t\t<QX700:{nameof(ImageCaptureNumber)}>{ImageCaptureNumber}</QX700:{nameof(ImageCaptureNumber)}>\r\n" +
                   $"\t\t\t<QX700:{nameof(ZRange)}>{ZRange}</QX700:{nameof(ZRange)}>\r\n" +
                   $"\t\t\t<QX700:{nameof(ROI)}>{ROI}</QX700:{nameof(ROI)}>\r\n";
        }
    }
}
