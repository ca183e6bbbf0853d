/*
 * Tests the licence checks of the instrument resolved from the RoboticBoot registrations. The
 * constructor points the REGISTRY_STANDIN_FILE environment variable at a per-test temporary file;
 * Dispose clears the variable and deletes the file. Refusal runs an action and returns the code of
 * the ManagedException it must throw. Environment variables are process-wide, so the setting is
 * visible to anything else running in the process at the time.
 */
using CommonData.Data;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using GalvoTro.Injection.Containers.Implementation;
using Robotic;
using Xunit;

namespace Tests.Robotic;

/// <summary>
/// No licence file or key is made: the expired licence is an object in memory.
/// </summary>
public class GlobalInstrumentTests : IDisposable
{
    private readonly string _registry = Path.Combine(Path.GetTempPath(), $"registry-{Guid.NewGuid():N}.txt");
    private readonly IGlobalInstrument _instrument;

    public GlobalInstrumentTests()
    {
        // Set before the container is built, so the instrument is created with the variable
        // already in place.
        Environment.SetEnvironmentVariable("REGISTRY_STANDIN_FILE", _registry);
        var container = new InjectionContainer();
        new RoboticBoot().Register(container);
        _instrument = container.Resolve<IGlobalInstrument>();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("REGISTRY_STANDIN_FILE", null);
        File.Delete(_registry);
    }

    private static ErrorCodes Refusal(Action action) => Assert.Throws<ManagedException>(action).Code;

    [Fact]
    public void NoLicence_IsRefusedAndNothingStarts()
    {
        // Without a licence, CheckLicenseFile, Start and InitializeAllModules all refuse with the
        // same code, and the state stays NotStarted.
        Assert.Equal(ErrorCodes.LicenseMissingOrCorrupted, Refusal(_instrument.CheckLicenseFile));
        Assert.Equal(ErrorCodes.LicenseMissingOrCorrupted, Refusal(_instrument.Start));
        Assert.Equal(ErrorCodes.LicenseMissingOrCorrupted, Refusal(() => _instrument.InitializeAllModules(true)));
        Assert.Equal(InstrumentState.NotStarted, _instrument.InstrumentState);
    }

    /// <summary>
    /// Both licences have expired; "SN-2" also differs from the instrument's serial number and
    /// yields the serial-number error, so that check is reported before expiration.
    /// </summary>
    [Theory]
    [InlineData("SN-1", ErrorCodes.LicenseExpiration)]
    [InlineData("SN-2", ErrorCodes.LicenseSerialNumber)]
    public void ExpiredOrForeignLicence_IsRefused(string licenceSerialNumber, ErrorCodes expected)
    {
        _instrument.SetSerialNumber("SN-1");
        var licence = new LicenseInfo
        {
            Copyright = "c", InstrumentType = "t", SerialNumber = licenceSerialNumber, ExpirationDateString = "2020-01-01",
            Thermocyclers = new LicenseInfo.ThermocyclersAccessRight { thermocycler_1 = true, thermocycler_2 = true },
            LevelsInLiftCount = 3, Channels = new List<FlashLedsID> { FlashLedsID.Led1_Blue },
        };
        licence.CheckDataIntegrity(); // sets the expiration date
        _instrument.License = licence;

        Assert.Equal("SN-1", _instrument.SerialNumber);
        Assert.Equal(expected, Refusal(_instrument.CheckLicenseFile));
        // StartAll refuses with the same code as CheckLicenseFile.
        Assert.Equal(expected, Refusal(_instrument.StartAll));
    }
}
