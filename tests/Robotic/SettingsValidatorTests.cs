using CommonException;
using CommonException.Data;
using GalvoTro.Injection.Containers.Implementation;
using Parameters;
using Parameters.Interface;
using Parameters.Manager;
using Robotic;
using Robotic.SettingsValidator;
using Xunit;

namespace Tests.Robotic;

public class SettingsValidatorTests : IDisposable
{
    private readonly DirectoryInfo _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "manuf-" + Guid.NewGuid()));
    public void Dispose() => _dir.Delete(true);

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
        container.RegisterInstance<IParametersManager>(manager);
        var validator = container.Resolve<IManufacturingSettingsValidator>();

        string exported = Path.Combine(_dir.FullName, "pressure.json");
        validator.ExportManufacturingPressureParameters(exported);
        validator.SetManufacturingParameter("Manufacturing.TankPressure.Target", "150");

        validator.ImportManufacturingPressureParameters(exported); // good setting
        Assert.Equal("200", validator.GetManufacturingParameter("Manufacturing.TankPressure.Target"));

        File.WriteAllText(exported, File.ReadAllText(exported).Replace("200", "900")); // bad setting
        Assert.Equal(ErrorCodes.LoadedCorruptedParameters,
            Assert.Throws<ManagedException>(() => validator.ImportManufacturingPressureParameters(exported)).Code);
        Assert.Equal("200", validator.GetManufacturingParameter("Manufacturing.TankPressure.Target"));
    }
}
