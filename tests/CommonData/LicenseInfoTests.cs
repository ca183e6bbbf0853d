/*
 * Reads files with the licence key and checks that LicenseInfo refuses what they yield. Padded
 * plain XML and seeded random bytes both deserialize to InternalApllicationError. A missing file
 * throws, and spliced licence XML is refused with the same code. A failed integrity check leaves
 * the object holding restricted values.
 */
using System.Text;
using CommonData.Data;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using Xunit;

namespace Tests.CommonData;

/// <summary>
/// No licence is made here: every file and every content below is refused.
/// </summary>
public class LicenseInfoTests
{
    /// <summary>
    /// Identity and expiry fields only; tests pad it into a file or splice elements before its
    /// closing tag.
    /// </summary>
    private const string Unsigned =
        "<privinor><copyright>c</copyright><instrument_type>t</instrument_type><serial_number>s</serial_number>" +
        "<expiration_date>2020-01-01</expiration_date></privinor>";

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FileNotSignedByTheLicenceKey_IsRefused(bool randomBytes)
    {
        string path = Path.GetTempFileName();
        try
        {
            // Two whole 256-byte blocks, so each goes through the public-key operation.
            byte[] content = Encoding.UTF8.GetBytes(Unsigned.PadRight(512));
            // Seed 4 makes the random content the same on every run.
            if (randomBytes)
                new Random(4).NextBytes(content);
            File.WriteAllBytes(path, content);

            // The read doesn't return plain XML as itself, so the root name is absent from its
            // output.
            if (!randomBytes)
                Assert.DoesNotContain("privinor", LicenseInfo.ReadLicenseFile(path, true));
            var e = Assert.Throws<ManagedException>(() =>
                LicenseInfo.DeserializeLicenseFile(LicenseInfo.ReadLicenseFile(path, true)));
            Assert.Equal(ErrorCodes.InternalApllicationError, e.Code);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void MissingFile_IsRefused()
    {
        Assert.Throws<ManagedException>(() => LicenseInfo.ReadLicenseFile(Path.Combine(Path.GetTempPath(), "no-licence.lic"), true));
    }

    [Theory]
    [InlineData("<channels_index><channel>1</channel></channels_index><levels_in_lift_count>3</levels_in_lift_count>")] // no thermocyclers
    [InlineData("<thermocyclers><thermocycler_1>false</thermocycler_1><thermocycler_2>false</thermocycler_2></thermocyclers>" +
                "<levels_in_lift_count>3</levels_in_lift_count><channels_index><channel>1</channel></channels_index>")]
    [InlineData("<thermocyclers><thermocycler_1>true</thermocycler_1><thermocycler_2>false</thermocycler_2></thermocyclers>" +
                "<levels_in_lift_count>9</levels_in_lift_count><channels_index><channel>1</channel></channels_index>")]
    [InlineData("<thermocyclers><thermocycler_1>true</thermocycler_1><thermocycler_2>true</thermocycler_2></thermocyclers>" +
                "<levels_in_lift_count>3</levels_in_lift_count><channels_index /><imfpanel />")]
    public void DataFailingIntegrity_IsRefused(string tail)
    {
        // The four tails vary the thermocycler flags, the lift level count and the channel list,
        // and every one must be refused with the same code.
        string xml = Unsigned.Replace("</privinor>", tail + "</privinor>");

        var e = Assert.Throws<ManagedException>(() => LicenseInfo.DeserializeLicenseFile(xml));
        Assert.Equal(ErrorCodes.InternalApllicationError, e.Code);
    }

    [Fact]
    public void FailedIntegrityCheck_FallsBackToRestrictedValues()
    {
        var license = new LicenseInfo { Copyright = "c", InstrumentType = "t", SerialNumber = "s", ExpirationDateString = "01/01/2020",
            LevelsInLiftCount = 3, Channels = new() { FlashLedsID.Led1_Blue } };

        // After the throw, the channels are empty and the lift count has dropped from 3 to 1. The
        // expiry string is still parsed: with day and month both 01, it gives 1 January 2020 under
        // either order.
        Assert.Throws<ManagedException>(license.CheckDataIntegrity);
        Assert.Empty(license.Channels);
        Assert.Equal(1, license.LevelsInLiftCount);
        Assert.Equal(new DateTime(2020, 1, 1), license.ExpirationDate);
    }
}
