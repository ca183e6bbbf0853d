/*
 * Saves captured, dark, raw chip, init, corrected chip, focus and flat field images, builds tile
 * file names and loads TIFF images. Because it is IDisposable, whoever owns an instance must
 * dispose of it.
 */
using System;
using CommonData.Data;
using CommonData.EnumTypes;
using CommonData.Interfaces;
using CommonDataEnumTypes;
using CommonException.Data;

namespace Robotic.ImageHelpers
{
    /// <summary>
    /// FileManager interface.
    /// </summary>
    public interface IImageFileManager : IDisposable
    {
        /// <summary>
        /// In this method and the other save methods except SaveChipCorrectedImage, syncCall is
        /// optional and defaults to false.
        /// </summary>
        void SaveCapturedImage(RawImage<byte> image, string filename, ImageCapturedType type, IMetaDataInstrument metaDataInstrument, bool syncCall = false);
        void SaveDarkImage(RawImage<byte> image, bool errorRaised, ChipCaptureInfos chipCaptureInfos, bool syncCall = false);
        void SaveChipRawImage(RawImage<byte> image, bool errorRaised, ChipCaptureInfos chipCaptureInfos, IMetadataInfo imageMetaDatas, bool syncCall = false);
        void SaveInitImage(RawImage<byte> image, IMetaDataInstrument metaDataInstrument, bool syncCall = false);
        /// <summary>
        /// Unlike the other save methods, syncCall has no default here, so every caller must pass
        /// it explicitly.
        /// </summary>
        void SaveChipCorrectedImage(RawImage<byte> correctedTileImage, bool errorRaised, ChipCaptureInfos captureInfo, IMetadataInfo imageMetaDatas, bool syncCall);
        void SaveAutoAdjustFocusImage(RawImage<byte> image, bool errorRaised, int channel, int indexOfImage, IMetadataInfo metaDatas, bool syncCall = false);
        void SaveFlatFieldImage(RawImage<byte> image, bool errorRaised, int channel, int indexOfImage, IMetadataInfo metaDatas, bool syncCall = false);
        string GetTileImageFilename(ChipCaptureInfos captureInfo);
        /// <summary>
        /// Takes the illumination file path as a string and returns an image of byte pixels.
        /// </summary>
        RawImage<byte> LoadTiffImage(string illuminationFile);
    }
}
