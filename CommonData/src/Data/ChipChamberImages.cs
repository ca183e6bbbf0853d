/*
 * Collects the images gathered for one chamber: dark frames keyed by flash time and corrected tile
 * images keyed by tile and LED channel. Dark frames are keyed by the flash time formatted to three
 * decimals, so times that round alike share one entry.
 */
using System.Collections.Generic;

namespace CommonData.Data
{
    public class ChipChamberImages
    {
        public ChipCaptureInfos ChipCaptureInfos;
        public Dictionary<string, RawImage<byte>> DarkImages;
        /// <summary>
        /// The constructor does not create this dictionary, so it stays null until a caller assigns
        /// it.
        /// </summary>
        public Dictionary<int, float[]> FlatFieldCorrection;
        public Dictionary<(int tileIndex, int ledChannel), RawImage<byte>> CorrectedTileImages;
        public ChipChamberImages()
        {
            DarkImages = new Dictionary<string, RawImage<byte>>();
            CorrectedTileImages = new Dictionary<(int tileIndex, int ledChannel), RawImage<byte>>();
        }
        public void StoreCorrectedImage(int tileIndex, int ledChannel, RawImage<byte> image)
        {
            // The lock lets concurrent callers store images, and Add throws if the same tile and
            // channel pair is stored twice.
            lock (CorrectedTileImages)
                CorrectedTileImages.Add((tileIndex, ledChannel), image);
        }
        public void AddDarkImage(double flashTime, RawImage<byte> image)
        {
            // Indexer assignment replaces any earlier image under the same key; for example 1.0004
            // and 1.0 both map to "1.000".
            DarkImages[flashTime.ToString("0.000")] = image;
        }
        public RawImage<byte> GetDarkImage(double flashTime)
        {
            return (IsDarkImageAlreadyCaptured(flashTime)) ? DarkImages[flashTime.ToString("0.000")] : null;
        }
        public bool IsDarkImageAlreadyCaptured(double flashTime)
        {
            return DarkImages.ContainsKey(flashTime.ToString("0.000"));
        }
    }
}
