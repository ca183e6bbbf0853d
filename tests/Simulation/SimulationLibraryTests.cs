/*
 * Builds the controller's boot sequence in-process. A temporary Parameters.json feeds the
 * parameters library, then the robotic boot, an in-process gRPC server and fake DAL facades are
 * registered, and the simulation library is registered and loaded. Robotic drivers resolved
 * afterwards come back as simulation decorators. The tests drive the X axis, the door monitor and
 * error injection through ISimulationCommunication and check that each server call changes what
 * the decorated modules report. Each instance owns its folder and server and releases both in
 * Dispose.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using CommunicationInterfaces;
using CommunicationPocos;
using DalFacade.Library.Interfaces;
using GalvoTro.Communication.Grpc.Server;
using GalvoTro.Injection.Containers.Implementation;
using ILibraries.Parameters;
using Parameters;
using Parameters.Interface;
using Parameters.Library;
using Parameters.Manager;
using Robotic;
using Robotic.BoardCommunication;
using Robotic.Door;
using Simulation.Base.Helper;
using Simulation.Base.Interfaces;
using Simulation.Library;
using Supervision.Management.Managers;
using Tests.Communication;
using Tests.InstrumentFeatures;
using Xunit;

namespace Tests.Simulation;

/// <summary>
/// The simulation booted as the controller does (parameters, robotic modules, then the simulation
/// library) with the shipped simulation.json. The loader reads only the program-data folder, so the
/// shipped file is handed to the same accessor when that folder holds none.
/// </summary>
public sealed class SimulationLibraryTests : IDisposable
{
    /// <summary>
    /// Holds Parameters.json for this instance only; Dispose deletes it recursively.
    /// </summary>
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("simulation");
    private readonly LocalGrpc _grpc = new("CommunicationInterfaces", "CommonDataEnumTypes");
    private readonly InjectionContainer _container = new();
    private readonly ISimulationCommunication _server;

    public SimulationLibraryTests()
    {
        var file = new FileInfo(Path.Combine(_dir.FullName, "Parameters.json"));
        // The serialized parameter list is written as raw bytes, and Load at the next steps reads
        // it back through ParametersParameter.
        File.WriteAllBytes(file.FullName, new ParametersManager().GetSerializedParameters(new List<IParameter>
        {
            new Parameter { Name = "ElectronicBoard.Robot.ExpectedFirmwareVersion", Value = "V1.00" },
            new Parameter { Name = "ElectronicBoard.Robot.FirmwareFile", Value = "robot.hex" },
            new Parameter { Name = "ElectronicBoard.Robot.SerialPortNumber", Value = 3 },
            new Parameter { Name = "ElectronicBoard.DownloadBaudRate", Value = 115200 },
        }));
        var parameters = new ParametersLibrary();
        parameters.Register(_container);
        parameters.Load(_container, new ParametersParameter(file));
        new RoboticBoot().Register(_container);
        _container.RegisterInstance<IServerProxy>(_grpc.Server);
        _container.RegisterInstance(Fake.Of<IDalSupervisionFacade>());
        _container.RegisterInstance(Fake.Of<IDalRoboticFacade>());
        _container.RegisterInstance(Fake.Of<ILocationManager>());

        var library = new SimulationLibrary();
        library.Register(_container);
        var accessor = _container.Resolve<ISimulationAccessor>();
        // The shipped file is loaded only when Register found no simulation types, so a
        // configuration it already picked up is not overwritten.
        if (accessor.GetAllLoadedSimulation().AllSimulationsTypes.Count == 0)
            accessor.LoadConfiguration(new FileInfo(ShippedSimulationFile()).ReadAsSimulationJsonFile());
        // Load runs after a configuration is in place, so the simulation starts from the shipped
        // alternatives.
        library.Load(_container);
        _server = _container.Resolve<ISimulationCommunication>();
    }

    /// <summary>
    /// CallerFilePath is filled in at compile time with this source file's path. The shipped file
    /// is therefore found two folders up from the source tree, under Simulation.Library, rather
    /// than relative to the build output.
    /// </summary>
    private static string ShippedSimulationFile([CallerFilePath] string path = "") =>
        Path.Combine(Path.GetDirectoryName(path)!, "..", "..", "Simulation.Library", "simulation.json");

    public void Dispose()
    {
        // The server is closed before the folder is removed.
        _grpc.Server.CloseServer();
        _dir.Delete(true);
    }

    /// <summary>The robot's X axis, set up as Robot.SetXAxisConfig and GlobalInstrument.WireModules do.</summary>
    private IAxisDriver AxisX()
    {
        var axis = _container.Resolve<IAxisDriverFactory>().AxisDriver(RoboticAxisID.RobotAxisX);
        axis.UnitConversionMMValue = 3175;
        axis.UnitConversionFullStepValue = 100000;
        axis.MicrostepsValue = 128;
        // AbsoluteMoveMm's injected error code is built from this base: the test expects
        // BaseErrorAxisX ORed with the StaticPositioning index.
        axis.ErrorCodeBase = ErrorCodes.BaseErrorAxisX;
        axis.BoardDriver = _container.Resolve<IBoardDriverFactory>().BoardDriver(ElectronicBoardID.RobotBoard);
        return axis;
    }

    [Fact]
    public void AxisMoveThroughTheDecoratedDriverEndsAtTheSimulatedPosition()
    {
        var axis = AxisX();
        // The exact decorator type shows that the simulation library replaced the driver the
        // factory hands out.
        Assert.IsType<global::Simulation.Robotic.Modules.AxisDriverSimulation>(axis);

        Assert.True(axis.AbsoluteMoveMm(42f, CallingMode.Blocking).IsTerminatedSuccessfully);
        // Compared to 2 decimal places, since the position passes through the unit conversions set
        // above.
        Assert.Equal(42f, axis.GetPositionMm(), 2);
    }

    [Fact]
    public void RelativeMoveOfTheSimulatedAxisMovesByItsDistance()
    {
        var axis = AxisX();
        var start = axis.GetPositionMm();

        Assert.True(axis.RelativeMoveMm(10f, 1, CallingMode.Blocking).IsTerminatedSuccessfully);
        // Measured from whatever position the axis starts at, to 1 decimal place.
        Assert.Equal(start + 10f, axis.GetPositionMm(), 1);
    }

    [Fact]
    public void SimulatedDoorSensorChangeReachesTheDoorSubscriber()
    {
        var door = _container.Resolve<IDoor>();
        // The collection lets the test wait up to 10 s for each status the door raises.
        var changes = new BlockingCollection<DoorStatus>();
        door.DoorStatusChanged += changes.Add;
        door.StartMonitoring();
        try
        {
            // The first event after StartMonitoring reports the simulated sensor's starting state,
            // Locked.
            Assert.True(changes.TryTake(out var first, 10000));
            Assert.Equal(DoorStatus.Locked, first);

            _server.SetLockedUnlockedDoorSensor(DoorStatus.Unlocked);
            Assert.True(changes.TryTake(out var next, 10000));
            Assert.Equal(DoorStatus.Unlocked, next);
            Assert.True(door.IsOpened);
        }
        finally
        {
            // Monitoring is stopped even when an assertion above fails.
            door.StopMonitoring();
        }
    }

    [Fact]
    public void ErrorInjectedThroughTheServerFailsTheNextCallWithItsCode()
    {
        var axis = AxisX();
        // Switches AxisDriverSimulation's AbsoluteMoveMm to its ThrowException alternative. The
        // names must match the decorator's class and method names.
        _server.UpdateSimulation(new SimulationUpdatePoco
        {
            DecoratorName = "AxisDriverSimulation", MethodName = "AbsoluteMoveMm", IsSimuEnabled = true, CurrentAlternative = "ThrowException",
        });

        var error = Assert.Throws<ManagedException>(() => axis.AbsoluteMoveMm(10f, CallingMode.Blocking));
        Assert.Equal(ErrorCodes.BaseErrorAxisX | (ErrorCodes)ErrorCodesAxisIndex.StaticPositioning, error.Code);

        // A listed robotic fault reaches the injector the board decorators consult.
        _server.InjectErrorCode((uint)ErrorCodes.AbnormalLedTemperature);
        // The null-forgiving operator relies on the injected code having marked a function in
        // fault; without one the call returns null and the test throws.
        Assert.Equal("BData_B_ReadLedRegul", _container.Resolve<ISimulationErrorInjector>().GetRoboticFunctionInFault()!.MethodName);
    }
}
