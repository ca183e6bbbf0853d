/*
 * Tests the manufacturing settings validator over a parameters file written into a per-test
 * temporary directory. One test covers export and import of the pressure settings and the
 * integrity check on import. Another checks the status reported after a tank check that fails. A
 * third checks that a thermocycler pressurization check raises ManufacturingActionCompleted.
 * Validator builds the manager from name and value pairs and pairs it with Fake.Of pressure and
 * thermocycler modules.
 */
using CommonData.Data;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using CommunicationPocos;
using GalvoTro.Injection.Containers.Implementation;
using Parameters;
using Parameters.Interface;
using Parameters.Manager;
using Robotic;
using Robotic.Pressure;
using Robotic.SettingsValidator;
using Robotic.Thermocycler;
using Tests.InstrumentFeatures;
using Xunit;

namespace Tests.Robotic;

public class SettingsValidatorTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own directory, removed by
    /// Dispose.
    /// </summary>
    private readonly DirectoryInfo _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "manuf-" + Guid.NewGuid()));
    public void Dispose() => _dir.Delete(true);

    /// <summary>A validator over the given parameters and a pressure module whose tank never reaches its target.</summary>
    private IManufacturingSettingsValidator Validator(IEnumerable<(string Name, object Value)> parameters)
    {
        // Every pair is written as an Adjustable parameter to the same Parameters.json and loaded
        // back, so the manager sees an intact file.
        var manager = new ParametersManager();
        var file = new FileInfo(Path.Combine(_dir.FullName, "Parameters.json"));
        File.WriteAllBytes(file.FullName, manager.GetSerializedParameters(
            parameters.Select(p => (IParameter)new Parameter { Name = p.Name, Kind = ParameterKind.Adjustable, Value = p.Value }).ToList()));
        manager.Load(file);
        return new ManufacturingSettingsValidator(Fake.Of<IPressure>(), Fake.Of<IThermoFactory>(), manager);
    }

    /// <summary>
    /// 15 status flags, all true: 3 single names, 8 from two functions x two modes x two
    /// thermocyclers, and 4 in-storage ones, such as
    /// Manufacturing.Pressurization.InStorage.TC1.Status.
    /// </summary>
    private static IEnumerable<(string, object)> StatusParameters() =>
        new[] { "Ramp.InStorage.TC1", "Ramp.InStorage.TC2", "TankPressure.InStorage" }
            .Concat(from f in new[] { "Pressurization", "PressureHolding" } from m in new[] { "InStorage", "Instrument" } from tc in new[] { "TC1", "TC2" } select $"{f}.{m}.{tc}")
            .Concat(from f in new[] { "BimetalSafety", "TemperatureCompensationControl" } from tc in new[] { "TC1", "TC2" } select $"{f}.InStorage.{tc}")
            .Select(s => ($"Manufacturing.{s}.Status", (object)true));

    [Fact]
    public void PressureSettings_ImportedOnlyWhenTheFileIsIntact()
    {
        var manager = new ParametersManager();
        var file = new FileInfo(Path.Combine(_dir.FullName, "Parameters.json"));
        File.WriteAllBytes(file.FullName, manager.GetSerializedParameters(new List<IParameter>
        {
            new Parameter { Name = "Manufacturing.TankPressure.Target", Kind = ParameterKind.Adjustable, Value = 200 },
        }));
        manager.Load(file);
        var container = new InjectionContainer();
        new RoboticBoot().Register(container);
        // Registered after the boot registrations, so the validator is given this loaded manager.
        container.RegisterInstance<IParametersManager>(manager);
        var validator = container.Resolve<IManufacturingSettingsValidator>();

        string exported = Path.Combine(_dir.FullName, "pressure.json");
        // The export holds the target value of 200.
        validator.ExportManufacturingPressureParameters(exported);
        // Changes the value to 150 so the import can be seen to restore it.
        validator.SetManufacturingParameter("Manufacturing.TankPressure.Target", "150");

        validator.ImportManufacturingPressureParameters(exported); // good setting
        Assert.Equal("200", validator.GetManufacturingParameter("Manufacturing.TankPressure.Target"));

        // Changing the text without the matching integrity data makes the import throw, and the
        // value stays 200, neither 900 nor reverted.
        File.WriteAllText(exported, File.ReadAllText(exported).Replace("200", "900")); // bad setting
        Assert.Equal(ErrorCodes.LoadedCorruptedParameters,
            Assert.Throws<ManagedException>(() => validator.ImportManufacturingPressureParameters(exported)).Code);
        Assert.Equal("200", validator.GetManufacturingParameter("Manufacturing.TankPressure.Target"));
    }

    [Fact]
    public void FailedTankCheck_KeepsItsErrorWhenTheStatusIsQueried()
    {
        var validator = Validator(StatusParameters().Concat(new (string, object)[]
        {
            ("Manufacturing.TankPressure.Parameters.TankTargetPressure", 200),
            ("Manufacturing.TankPressure.Parameters.Duration", 1000),
            ("Manufacturing.TankPressure.Parameters.MaxPressureDrop", 5),
        }));
        // The status is queried before and after the check; the later query must still report the
        // tank failure.
        validator.GetManufacturingFunctionsStatus();
        using var completed = new ManualResetEventSlim();
        // Subscribed before the check starts, since completion is awaited with a timeout and may
        // be signalled from another thread.
        validator.ManufacturingActionCompleted += completed.Set;

        validator.CheckTankPressurization();
        Assert.True(completed.Wait(TimeSpan.FromSeconds(10)));

        var tank = validator.GetManufacturingFunctionsStatus().Single(f => f.Function == ManufacturingFunction.CheckTankPressurization);
        Assert.False(tank.Status);
        // The exact text of the failure is asserted, so changing the message breaks the test.
        Assert.Equal("Tank pressure did not reach the setpoint within the allowed time.", tank.ErrorMessage);
    }

    [Fact]
    public void ThermocyclerPressurizationCheck_SignalsItsEnd()
    {
        const string steps = "Manufacturing.Pressurization.Parameters";
        // Three steps: a slope up to 1000, a hold with a maximum drop of 20, and a slope down to
        // 0, with a tank target of 1500.
        var validator = Validator(new (string, object)[]
        {
            ($"{steps}.TankTargetPressure", 1500), ($"{steps}.TankTolerancePressure", 50),
            ($"{steps}.Step1_Slope.Name", "Up"), ($"{steps}.Step1_Slope.PressureSetpoint", 1000), ($"{steps}.Step1_Slope.PressureTolerance", 5),
            ($"{steps}.Step1_Slope.SlopeValue", 50), ($"{steps}.Step1_Slope.SlopeTolerance", 2),
            ($"{steps}.Step2_Hold.Name", "Hold"), ($"{steps}.Step2_Hold.Duration", 10), ($"{steps}.Step2_Hold.MaxPressureDrop", 20),
            ($"{steps}.Step3_Slope.Name", "Down"), ($"{steps}.Step3_Slope.PressureSetpoint", 0), ($"{steps}.Step3_Slope.PressureTolerance", 5),
            ($"{steps}.Step3_Slope.SlopeValue", 50), ($"{steps}.Step3_Slope.SlopeTolerance", 2),
        });
        using var completed = new ManualResetEventSlim();
        validator.ManufacturingActionCompleted += completed.Set;

        validator.CheckThermocyclerPressurization(new ThermoListPoco { thermoList = new() { ThermoID.TC1 } }, SettingsMode.InStorage);

        // Only completion within 10 s is checked, not whether the check passed.
        Assert.True(completed.Wait(TimeSpan.FromSeconds(10)));
    }
}
