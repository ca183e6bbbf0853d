/*
 * Plain data holder describing one image capture: chamber, LED channel, tile, barcode, exposure
 * time and gain, with no logic of its own.
 */
using CommonData.EnumTypes;

namespace CommonData.Data
{
    public class ChipCaptureInfos
    {
        public string ChamberName { get; set; }
        public CommonDataEnumTypes.FlashLedsID Channel { get; set; }
        public int Tile { get; set; }
        public string Barcode { get; set; }
        public int ExposureTime { get; set; }
        public int Gain { get; set; }
    }
}
