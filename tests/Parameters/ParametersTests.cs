/*
 * Tests the parameters manager. It serialises a parameter list to a JSON file and loads it back.
 * It flags the file as corrupted when its integrity data no longer matches the values, reports
 * whether adjustable parameters are adjusted, and writes changes back with Update. The library
 * tests check that the manager is registered in the container and loaded only from a
 * ParametersParameter. Each test writes into its own temporary directory.
 */
using System.Text;
using CommonData.EnumTypes;
using GalvoTro.Injection.Containers.Implementation;
using ILibraries.Parameters;
using Parameters;
using Parameters.Interface;
using Parameters.Library;
using Parameters.Manager;
using Xunit;

namespace Tests.Parameters;

public class ParametersTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own directory, removed by
    /// Dispose.
    /// </summary>
    private readonly DirectoryInfo _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "params-" + Guid.NewGuid()));
    public void Dispose() => _dir.Delete(true);

    private FileInfo WriteFile()
    {
        var list = new List<IParameter>
        {
            new Parameter { Name = "Thermo.Gain", Kind = ParameterKind.Adjustable, Unit = Unit.Temperature, Comments = "c", Value = 2.5, IsAdjusted = true },
            new Parameter { Name = "Manufacturing.Offset", Kind = ParameterKind.Adjustable, Value = 7 },
        };
        var file = new FileInfo(Path.Combine(_dir.FullName, "Parameters.json"));
        // The file is produced by the manager's own serialiser, so it carries whatever integrity
        // data Load checks.
        File.WriteAllBytes(file.FullName, new ParametersManager().GetSerializedParameters(list));
        return file;
    }

    [Fact]
    public void LibraryLoadsFileWrittenBySerializerAndUpdateKeepsItValid()
    {
        var file = WriteFile();
        var container = new InjectionContainer();
        var library = new ParametersLibrary();
        library.Register(container);
        library.Load(container, new ParametersParameter(file));

        var manager = container.Resolve<IParametersManager>();
        Assert.Equal(2, manager.ParametersCount);
        Assert.False(manager.AreLoadedParametersCorrupted());
        Assert.Equal(2.5, manager.GetParameter("Thermo.Gain")!.GetValue().GetDouble());
        Assert.True(manager.IsAdjustableParametersAllAdjusted()); // Manufacturing.* is ignored
        Assert.Throws<ArgumentOutOfRangeException>(() => manager.GetParameter("Missing"));

        // The new value has no IsAdjusted flag, which is why the reloaded file later reports
        // adjustable parameters as not all adjusted.
        manager.SetParameter(new Parameter { Name = "Thermo.Gain", Kind = ParameterKind.Adjustable, Value = 3.0 });
        // Update writes back to the file passed to Load, so a fresh manager sees 3.0 and an intact
        // file.
        manager.Update();
        var reloaded = new ParametersManager();
        reloaded.Load(file);
        Assert.False(reloaded.AreLoadedParametersCorrupted());
        Assert.Equal(3.0, reloaded.GetParameter("Thermo.Gain")!.GetValue().GetDouble());
        Assert.False(reloaded.IsAdjustableParametersAllAdjusted());
    }

    [Fact]
    public void FileWithMismatchedKeyIsFlaggedCorrupted()
    {
        var file = WriteFile();
        // Only the value text changes, not the stored integrity data, so the values no longer
        // match it.
        File.WriteAllText(file.FullName, File.ReadAllText(file.FullName).Replace("2.5", "9.5"));
        var manager = new ParametersManager();
        manager.Load(file);
        // The code still loads the values but reports them corrupted; BoardDriver then ignores them.
        Assert.Equal(2, manager.ParametersCount);
        Assert.True(manager.AreLoadedParametersCorrupted());
    }

    [Fact]
    public void LoadOfAMissingFile_LeavesTheEarlierFileOutOfUpdate()
    {
        var file = WriteFile();
        var manager = new ParametersManager();
        manager.Load(file);
        // Loading a missing file does not throw here, but the manager now points at it: Update
        // fails instead of rewriting the first file.
        manager.Load(new FileInfo(Path.Combine(_dir.FullName, "Missing.json")));

        Assert.Throws<FileNotFoundException>(manager.Update);
        var reloaded = new ParametersManager();
        reloaded.Load(file);
        // The first file is left untouched and still holds both parameters.
        Assert.Equal(2, reloaded.ParametersCount);
    }

    [Fact]
    public void LibraryLoadRefusesWrongParameterType()
    {
        var container = new InjectionContainer();
        var library = new ParametersLibrary();
        library.Register(container);
        // A LogParameter is not the expected parameter type, so Load refuses it with a message
        // naming ParametersParameter.
        var ex = Assert.Throws<InvalidCastException>(() => library.Load(container, new LogParameter(_dir)));
        Assert.Contains(nameof(ParametersParameter), ex.Message);
        // Load with no parameter at all is refused with InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => library.Load(container));
        // After both refusals the registered manager is still empty.
        Assert.Equal(0, container.Resolve<IParametersManager>().ParametersCount);
    }
}
