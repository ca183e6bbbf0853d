/*
 * Writes and reads 16-bit grayscale TIFF images for the instrument's capture kinds, storing a
 * metadata string in custom tag 700. Each public Save method builds a file path from the capture
 * kind, an error flag and capture details. It copies camera and LED data from the image into the
 * metadata object, then hands off to `SaveImage`. `SaveImage` writes on a thread-pool task and
 * waits only when `syncCall` is true. Failed captures go to a shared failed folder with a "FAILED
 * - " name prefix. Folder getters create their folder on every call.
 */
using CommonData.Data;
using CommonData.EnumTypes;
using CommonData.Interfaces;
using CommonData.Managers.EnvironmentHelpers;
using BitMiracle.LibTiff.Classic;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Robotic.ImageHelpers
{
    public class ImageFileManager : IImageFileManager, IDisposable
    {
        /// <summary>
        /// Private tag number holding the metadata text; `LoadTiffImage` reads it back from the
        /// same tag.
        /// </summary>
        private const TiffTag TIFFTAG_QX700_METADATA = (TiffTag)700;

        public ImageFileManager()
        {
        }

        /// <summary>
        /// The generated name is already a full path under the standard folder. `Path.Combine` in
        /// `SaveCapturedImage` returns a rooted second argument unchanged, so the file stays there.
        /// </summary>
        public void SaveInitImage(
            RawImage<byte> image,
            IMetaDataInstrument metaDataInstrument,
            bool syncCall = false)
        {
            string filename = GenerateInitImageFileName();

            SaveCapturedImage(image, filename, ImageCapturedType.Standard, metaDataInstrument, syncCall);
        }

        /// <summary>
        /// Unlike the chip and calibration savers, this one takes a bare file name and puts it in
        /// the folder chosen for `type`, building fresh metadata from the instrument data.
        /// </summary>
        public void SaveCapturedImage(
            RawImage<byte> image,
            string filename,
            ImageCapturedType type,
            IMetaDataInstrument metaDataInstrument,
            bool syncCall = false)
        {
            GenericMetadata imageMetaData = new GenericMetadata(metaDataInstrument);

            AddGenericMetadata(image, imageMetaData);

            string path = Path.Combine(GetDirectoryFromCaptureType(type), filename);

            SaveImage(image, path, imageMetaData, syncCall);
        }

        public void SaveDarkImage(RawImage<byte> image, bool errorRaised, ChipCaptureInfos chipCaptureInfos, bool syncCall = false)
        {
        }

        /// <summary>
        /// `GenerateChipRawImageFileName` returns a full path, so `SaveImage` gets it without
        /// further combining.
        /// </summary>
        public void SaveChipRawImage(
            RawImage<byte> image,
            bool errorRaised,
            ChipCaptureInfos chipCaptureInfos,
            IMetadataInfo imageMetaDatas,
            bool syncCall = false)
        {
            string filename = GenerateChipRawImageFileName(errorRaised, chipCaptureInfos);

            AddGenericMetadata(image, imageMetaDatas);
            SaveImage(image, filename, imageMetaDatas, syncCall);
        }

        public void SaveChipCorrectedImage(
            RawImage<byte> image,
            bool errorRaised,
            ChipCaptureInfos chipCaptureInfos,
            IMetadataInfo imageMetaDatas,
            bool syncCall = false)
        {
            string filename = GenerateChipCorrectedImageFileName(errorRaised, chipCaptureInfos);

            AddGenericMetadata(image, imageMetaDatas);
            SaveImage(image, filename, imageMetaDatas, syncCall);
        }

        public void SaveAutoAdjustFocusImage(RawImage<byte> image, bool errorRaised,
            int channel, int indexOfImage, IMetadataInfo metaDatas, bool syncCall = false)
        {
            string filename = GenerateAutoAdjustImageFileName(errorRaised, channel, indexOfImage);

            AddGenericMetadata(image, metaDatas);

            SaveImage(image, filename, metaDatas, syncCall);
        }

        public void SaveFlatFieldImage(RawImage<byte> image, bool errorRaised,
            int channel, int indexOfImage, IMetadataInfo metaDatas, bool syncCall = false)
        {
            string filename = GenerateFlatFieldImageFileName(errorRaised, channel, indexOfImage);

            AddGenericMetadata(image, metaDatas);

            SaveImage(image, filename, metaDatas, syncCall);
        }

        /// <summary>
        /// Write errors are caught inside the task and only traced, so callers never learn of a
        /// failed save even with `syncCall`. Without `syncCall`, the caller may change `image` or
        /// the metadata before the task reads them.
        /// </summary>
        private void SaveImage(RawImage<byte> image, string filename, IMetadataInfo? metaDatas, bool syncCall)
        {
            var async = Task.Run(() =>
            {
                try
                {
                    // A null image becomes a black 1200×1920 frame; 1200 × 1920 pixels × 2 bytes =
                    // 4,608,000 bytes, matching the 16 bits per sample set below.
                    image ??= new RawImage<byte>(new byte[4608000], 1200, 1920, null);

                    using (Tiff imageTiff = Tiff.Open(filename, "w"))
                    {
                        if (metaDatas is not null)
                        {
                            imageTiff.SetField(TIFFTAG_QX700_METADATA,
                                metaDatas.ToString().Length, metaDatas.ToString());
                        }

                        imageTiff.SetField(TiffTag.IMAGEWIDTH, image.Width);
                        imageTiff.SetField(TiffTag.IMAGELENGTH, image.Height);

                        imageTiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                        imageTiff.SetField(TiffTag.BITSPERSAMPLE, 16);
                        imageTiff.SetField(TiffTag.ORIENTATION, Orientation.TOPLEFT);

                        // One strip holds the whole image, so the single `WriteEncodedStrip(0, …)`
                        // call below writes every row.
                        imageTiff.SetField(TiffTag.ROWSPERSTRIP, image.Height);
                        imageTiff.SetField(TiffTag.XRESOLUTION, 96);
                        imageTiff.SetField(TiffTag.YRESOLUTION, 96);

                        imageTiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                        imageTiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                        imageTiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
                        imageTiff.SetField(TiffTag.FILLORDER, FillOrder.LSB2MSB);

                        // Writes the directory with the fields set so far before the pixel data is
                        // encoded.
                        imageTiff.CheckpointDirectory();
                        imageTiff.WriteEncodedStrip(0, image.Image, image.Image.Length);
                        Trace.TraceInformation("ImageFileManager.SaveImage - Image saved: ", "'" + filename + "'");
                    }
                }
                catch (Exception)
                {
                    Trace.TraceInformation("ImageFileManager.SaveImage - Error while saving image on disk", "'" + filename + "'");
                }
            });

            if (syncCall)
            {
                async.Wait();
            }
        }

        /// <summary>
        /// Copies exposure, gain, timing and LED data from the image into the metadata; with a null
        /// image the metadata is left as given.
        /// </summary>
        private static void AddGenericMetadata(RawImage<byte> image, IMetadataInfo imageMetadata)
        {
            if (image is not null)
            {
                imageMetadata.SetMetadataCameraInfo(image.Exposure, image.Gain,
                                                    image.TimeCreationImage, image.CaptureDuration);
                imageMetadata.SetMetadataLedInfo(image.LedID, image.Current, image.Voltage, image.LedAxisPosition);
            }
        }

        /// <summary>
        /// Reads width, height, metadata text and all strips into one buffer. Files without tag 700
        /// still load, with empty metadata. Pixel data is kept as raw bytes, two per 16-bit sample.
        /// </summary>
        public RawImage<byte> LoadTiffImage(string illuminationFile)
        {
            using (Tiff tiff = Tiff.Open(illuminationFile, "r"))
            {
                int width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                int height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();

                FieldValue[]? metadata = tiff.GetField(TIFFTAG_QX700_METADATA);

                var metadataString = string.Empty;

                if (metadata is null)
                {
                    Trace.TraceInformation("ImageFileManager.LoadTiffImage - Error while loading tiff image: no metadata found");
                }
                else
                {
                    // Takes the second returned field as the text, matching the (length, text)
                    // pair that `SaveImage` stores.
                    metadataString = metadata[1].ToString();
                }


                int nbStrips = tiff.NumberOfStrips();
                // `StripSize` is the decoded size of a full strip; a file from `SaveImage` has one
                // strip, so the buffer equals the whole image.
                int length = nbStrips * tiff.StripSize();
                byte[] buffer = new byte[length];

                for (int i = 0; i < nbStrips; i++)
                {
                    tiff.ReadEncodedStrip(i, buffer, i * tiff.StripSize(), tiff.StripSize());
                }

                return new RawImage<byte>(buffer, width, height,metadataString);
            }
        }

        /// <summary>
        /// Any capture type without its own case falls back to the failed folder.
        /// </summary>
        private static string GetDirectoryFromCaptureType(ImageCapturedType type)
        {
            switch (type)
            {
                case ImageCapturedType.Darkned:
                    return GenerateDarknedImageFolder();
                case ImageCapturedType.Failed:
                    return GenerateFailedImageFolder();
                case ImageCapturedType.Standard:
                    return GenerateStandardImageFolder();
                case ImageCapturedType.FlatField:
                    return GenerateFlatFieldImageFolder();
                default:
                    return GenerateFailedImageFolder();
            }
        }

        private string GenerateDarkImageFileName(bool errorRaised, ChipCaptureInfos chipCaptureInfos)
        {
            string darkImageFolder = errorRaised ? GenerateFailedImageFolder() : GenerateDarknedImageFolder();

            var filename = AddPrefixFailed(errorRaised) +
                           chipCaptureInfos.Barcode +
                           "__Dark" + chipCaptureInfos.ExposureTime.ToString() + ".tif";

            return Path.Combine(darkImageFolder, filename);
        }

        /// <summary>
        /// Example: barcode "B1", chamber "A", channel 2, tile 5, no error gives
        /// "B1_A_CH_2_index_5_raw.tif" in the scan folder. With an error it becomes "FAILED -
        /// B1_A_CH_2_index_5_raw.tif" in the failed folder.
        /// </summary>
        private static string GenerateChipRawImageFileName(bool errorRaised, ChipCaptureInfos chipCaptureInfos)
        {
            string imageFolder = errorRaised ? GenerateFailedImageFolder() : GenerateScanImageFolder();

            var filename = AddPrefixFailed(errorRaised) +
                           AddChipInfosString(chipCaptureInfos, errorRaised) +
                           "_raw.tif";

            return Path.Combine(imageFolder, filename);
        }

        /// <summary>
        /// Example: channel 1, index 3, no error gives "ZAutoAdjust_Channel_1-3.tif" in the focus
        /// folder.
        /// </summary>
        private static string GenerateAutoAdjustImageFileName(bool errorRaised, int channel, int indexOfImage)
        {
            string imageFolder = errorRaised ? GenerateFailedImageFolder() : GenerateAutoAdjustImageFolder();

            var filename = AddPrefixFailed(errorRaised) + AddAutoAdjustString(channel, indexOfImage) + ".tif";

            return Path.Combine(imageFolder, filename);
        }

        /// <summary>
        /// Example: channel 2, index 4 with an error gives "FAILED -
        /// TmpCalibrationIllumination_LED2_4.tif" in the failed folder.
        /// </summary>
        private static string GenerateFlatFieldImageFileName(bool errorRaised, int channel, int indexOfImage)
        {
            string imageFolder = errorRaised ? GenerateFailedImageFolder() : GenerateFlatFieldImageFolder();

            var filename = AddPrefixFailed(errorRaised) + AddFlatFieldString(channel, indexOfImage) + ".tif";

            return Path.Combine(imageFolder, filename);
        }

        /// <summary>
        /// Same name as `GetTileImageFilename` when no error is raised, so the saved corrected tile
        /// is found at the path given to the stitcher.
        /// </summary>
        private static string GenerateChipCorrectedImageFileName(bool errorRaised, ChipCaptureInfos chipCaptureInfos)
        {
            string imageFolder = errorRaised ? GenerateFailedImageFolder() : GenerateScanImageFolder();

            string filename = GenerateTileImageFileName(errorRaised, chipCaptureInfos);

            return Path.Combine(imageFolder, filename);
        }

        private static string GenerateTileImageFileName(bool errorRaised, ChipCaptureInfos captureInfo)
        {
            return AddPrefixFailed(errorRaised) +
                           AddChipInfosString(captureInfo, errorRaised)
                           + "_corrected.tif";
        }

        /// <summary>
        /// Get the name of the tile image which will be stitched to caller.
        /// </summary>
        public string GetTileImageFilename(ChipCaptureInfos captureInfo)
        {
            // Unlike the Generate…Folder helpers, this does not create the scan folder.
            string folder = EnvironmentManager.QX700InstrumentControllerImagesScanFolder.FullName;
            string filename = GenerateTileImageFileName(false, captureInfo);
            return Path.Combine(folder, filename);
        }

        private string GenerateInitImageFileName()
        {
            string folderOfImage = GenerateStandardImageFolder();

            // Second-resolution timestamp, so two captures in the same second produce the same
            // name.
            string filename = "InitCamera_" + DateTime.Now.ToString("yyMMdd_HHmmss") + ".tif";

            return Path.Combine(folderOfImage, filename);
        }

        /// <summary>
        /// Each folder helper creates its folder if needed, then returns the absolute path;
        /// `Directory.CreateDirectory` does nothing when the folder already exists.
        /// </summary>
        public static string GenerateDarknedImageFolder()
        {
            var folder = EnvironmentManager.QX700InstrumentControllerDarkenedImagesFolder.FullName;
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string GenerateStandardImageFolder()
        {
            var folder = EnvironmentManager.QX700InstrumentControllerImagesStandardFolder.FullName;
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string GenerateScanImageFolder()
        {
            var folder = EnvironmentManager.QX700InstrumentControllerImagesScanFolder.FullName;
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string GenerateAutoAdjustImageFolder()
        {
            var folder = EnvironmentManager.QX700InstrumentControllerImagesFocusFolder.FullName;
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string GenerateFlatFieldImageFolder()
        {
            var folder = EnvironmentManager.QX700InstrumentControllerImagesFlatFieldFolder.FullName;
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string GenerateFailedImageFolder()
        {
            var folder = EnvironmentManager.QX700InstrumentControllerFailedImagesFolder.FullName;
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string AddPrefixFailed(bool exceptionsHappened)
        {
            if (exceptionsHappened)
            {
                return "FAILED - ";
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the prefix only when all three hold: an error occurred, this was the second try,
        /// and no barcode was decoded.
        /// </summary>
        public static string AddPrefixOtherSide(bool exceptionsHappened, bool isSecondTry, string decodedBarcode)
        {
            if (exceptionsHappened && isSecondTry && string.IsNullOrEmpty(decodedBarcode))
            {
                return "Other Side  - ";
            }

            return string.Empty;
        }

        public static string AddDateTimeString(bool withMillisecond = false)
        {
            return AddDateTimeString(DateTime.Now, withMillisecond);
        }

        /// <summary>
        /// Pattern "yyyy.MM.dd - HH.mm.ss", with ".fff" milliseconds appended on request; dots and
        /// a dash avoid the ':' characters that file names cannot contain.
        /// </summary>
        public static string AddDateTimeString(DateTime dt, bool withMillisecond = false)
        {
            string millisecond = withMillisecond ? ".fff" : string.Empty;
                
            return dt.ToString("yyyy.MM.dd - HH.mm.ss" + millisecond);
        }

        /// <summary>
        /// Null capture info gives an empty string, so the name is just the prefix and suffix, e.g.
        /// "_raw.tif". Channel is written as its enum number.
        /// </summary>
        public static string AddChipInfosString(ChipCaptureInfos chipCaptureInfos, bool exceptionsHappened) =>
            chipCaptureInfos == null
                ? string.Empty
                : $"{chipCaptureInfos.Barcode}_{chipCaptureInfos.ChamberName}_CH_{(int)chipCaptureInfos.Channel}_index_{chipCaptureInfos.Tile}";

        /// <summary>
        /// A negative index marks a best point: index -2 on channel 1 gives
        /// "ZAutoAdjust_Channel_1-Best_Pt2".
        /// </summary>
        public static string AddAutoAdjustString(int channel, int indexOfImage)
        {
            var indexOfImageString = indexOfImage >= 0 ? indexOfImage.ToString() : $"Best_Pt{Math.Abs(indexOfImage)}";
            return $"ZAutoAdjust_Channel_{channel}-{indexOfImageString}";
        }

        /// <summary>
        /// Non-negative indexes give temporary names, e.g. channel 3, index 0 gives
        /// "TmpCalibrationIllumination_LED3_0". A negative index gives the final
        /// "CalibrationIllumination_LED3".
        /// </summary>
        private static string AddFlatFieldString(int channel, int indexOfImage)
        {
            var prefix = indexOfImage >= 0? "Tmp" : string.Empty;
            var constName = "CalibrationIllumination";
            var channelStr = $"LED{channel}";
            var suffix = indexOfImage >= 0? $"_{indexOfImage}" : string.Empty;
            return $"{prefix}{constName}_{channelStr}{suffix}";
        }

        public void Dispose()
        {
        }

    }
}
