using CommonData.Data;
using CommonData.Interfaces;
using CommonDataEnumTypes;
using DalFacade.Library;
using DalFacade.Library.Interfaces;
using ErrorManager.Core.ErrorManager.Core;
using ErrorManager.Core.Registering.Factory;
using FeaturesManagement;
using GalvoTro.Injection.Containers.Implementation;
using ILibraries.Parameters;
using Robotic;
using Robotic.Door;
using Robotic.IMF;
using Robotic.ImageHelpers;
using Robotic.InputOutputSensors;
using Robotic.Loading;
using Robotic.Optical;
using Robotic.Pressure;
using Robotic.Robot;
using Robotic.Thermocycler;
using Supervision.Management;
using System.Reflection;
using Tests.InstrumentFeatures;
using Xunit;

namespace Tests.SupervisionManagement;

/// <summary>
/// The supervision as the controller builds it (its boot, the error manager core, the features
/// manager and the SQLite supervision database), on stand-in modules that record their calls.
/// </summary>
public sealed class SupervisionRig : IDisposable
{
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("supervision");
    public readonly InjectionContainer Container = new();
    public readonly IGlobalInstrument Instrument = Fake.Of<IGlobalInstrument>();
    public readonly ILoading Loading = Fake.Of<ILoading>();
    /// <summary>
    /// DispatchProxy builds an IRobot whose every call goes through LidRobot.Invoke.
    /// </summary>
    public readonly IRobot Robot = DispatchProxy.Create<IRobot, LidRobot>();
    public readonly IInputOutputSensors Sensors = Fake.Of<IInputOutputSensors>();
    public readonly IDalSupervisionFacade Dal;

    public SupervisionRig()
    {
        new DalSupervisionBoot().Register(Container);
        // The database is loaded before the facade is resolved and handed to FeaturesManager.
        Container.Resolve<IDalSupervisionLoader>().Load(new DatabaseParameter(_dir));
        Dal = Container.Resolve<IDalSupervisionFacade>();

        var instrument = Fake.Of(Instrument);
        // Eight lift levels make Slot8 the highest free level that the load test expects.
        instrument.Values["License"] = new LicenseInfo { LevelsInLiftCount = 8 };
        instrument.Values["Loading"] = Loading;
        instrument.Values["Robot"] = Robot;
        instrument.Values["ThermoFactory"] = new Thermos(Instrument);
        Fake.Of(Instrument.Thermo2).Values["ThermoID"] = ThermoID.TC2;
        // Both lids start closed; the priority test opens lid 1 to hold jobs back.
        Fake.Of(Sensors).Values["ClosedLid1Sensor"] = LidStatus.Closed;
        Fake.Of(Sensors).Values["ClosedLid2Sensor"] = LidStatus.Closed;
        var dalRobotic = Fake.Of<IDalRoboticFacade>();
        Container.RegisterInstance(Instrument);
        Container.RegisterInstance(Loading);
        Container.RegisterInstance(Robot);
        Container.RegisterInstance(Sensors);
        Container.RegisterInstance(dalRobotic);
        Container.RegisterInstance(Fake.Of<IPressure>());
        Container.RegisterInstance(Fake.Of<IDoor>());
        Container.RegisterInstance(Instrument.ThermoFactory);
        Container.RegisterInstance(Fake.Of<IOpticalModule>());
        Container.RegisterInstance(Fake.Of<ILedsBlock>());
        Container.RegisterInstance(Fake.Of<IImageFileManager>());
        Container.RegisterInstance(Fake.Of<IMetaDataInstrument>());
        Container.RegisterInstance<IFeaturesManager>(new FeaturesManager(Instrument, Fake.Of<IIMF>(), Dal, dalRobotic));
        new ErrorManagerCoreBoot().Register(Container);
        Container.RegisterInstance<IErrorStrategyFactory>(new ErrorStrategyFactory(Container));

        // Register and Initialize run only after every dependency the boot resolves is in the
        // container.
        var boot = new SupervisionManagementBoot();
        boot.Register(Container);
        boot.Initialize(Container);
    }

    /// <summary>The robot stand-in reports a lid closed until it moves it open, as the lid sensors would.</summary>
    public class LidRobot : Fake
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            // The base call records the call and produces the default result. Values is then
            // updated under the Calls lock.
            var result = base.Invoke(method, args);
            lock (Calls)
            {
                // args[0] is the lid and args[1] the request. Open stores NotClosed under
                // "Lid<lid>", and any other request stores Closed.
                if (method.Name == "MoveLid") Values[$"Lid{args[0]}"] = (LidRequest)args[1] == LidRequest.Open ? LidStatus.NotClosed : LidStatus.Closed;
                // GetLidState reports Closed for a lid never moved; all other methods return the
                // base result.
                return method.Name == "GetLidState" ? Values.GetValueOrDefault($"Lid{args[0]}", LidStatus.Closed) : result;
            }
        }
    }

    /// <summary>The factory hands out the instrument's own thermocycler stand-ins.</summary>
    private sealed class Thermos(IGlobalInstrument instrument) : IThermoFactory
    {
        /// <summary>
        /// Any ID other than TC1 yields Thermo2.
        /// </summary>
        public IThermo Thermo(ThermoID thermo) => thermo == ThermoID.TC1 ? instrument.Thermo1 : instrument.Thermo2;
    }

    public T Get<T>() => Container.Resolve<T>();

    /// <summary>Module stand-ins are not ready until a test says so; orders booking them wait.</summary>
    public void Ready(object module) => Fake.Of(module).Values["IsReady"] = true;

    public static void WaitFor(Func<bool> condition)
    {
        // Polls every 20 ms for up to 10 s. The final assertion re-evaluates the condition, so a
        // timeout fails the test instead of passing silently.
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition() && DateTime.UtcNow < deadline) Thread.Sleep(20);
        Assert.True(condition());
    }

    public void Dispose()
    {
        // The facade is disposed first to release the database file. An IOException on delete is
        // ignored, leaving the folder behind.
        Dal.Dispose();
        try { _dir.Delete(true); } catch (IOException) { }
    }
}
