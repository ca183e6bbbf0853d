/*
 * Saves an 8 x 4 raw image as a TIFF in the standard images folder, loads it back, and checks that
 * the size, the pixel bytes and the instrument serial number in the metadata come back unchanged.
 */
using CommonData.Data;
using CommonData.EnumTypes;
using CommonData.Managers.EnvironmentHelpers;
using Robotic.ImageHelpers;
using Xunit;

namespace Tests.Robotic;

public class ImageFileTests
{
    [Fact]
    public void CapturedImage_IsWrittenAsTiffAndReadBackWithItsMetadata()
    {
        // 64 bytes, 2 per pixel; the largest value is 63 x 3 = 189, so every byte is distinct and
        // none wraps, and any reordering would show.
        byte[] pixels = Enumerable.Range(0, 8 * 4 * 2).Select(i => (byte)(i * 3)).ToArray(); // 8 x 4, 16 bits
        var manager = new ImageFileManager();
        string name = $"test-{Guid.NewGuid():N}.tif";
        string path = Path.Combine(EnvironmentManager.QX700InstrumentControllerImagesStandardFolder.FullName, name);
        try
        {
            // syncCall is true so the file exists before LoadTiffImage reads it.
            manager.SaveCapturedImage(new RawImage<byte>(pixels, 8, 4), name, ImageCapturedType.Standard,
                new MetaDataInstrument { SerialNumber = "SN-IMG-1" }, syncCall: true);

            RawImage<byte> read = manager.LoadTiffImage(path);
            Assert.Equal((8, 4), (read.Width, read.Height));
            Assert.Equal(pixels, read.Image);
            Assert.Equal("SN-IMG-1", read.GetMetadataInstrumentSerialNumber());
        }
        finally
        {
            // Runs even when an assertion fails, so the image does not remain in the shared
            // folder.
            File.Delete(path);
        }
    }
}
