/*
 * Runs the business service against a SQLite database in a temporary folder and an instrument made
 * of Stub proxies. The constructor stores answers on the stubs and registers the instrument's
 * sub-modules. It then boots features, error management and supervision before the business boot,
 * and resolves IBusinessServices. Tests act through that service, raise events on the loading fake
 * to play the hardware, and read results back from the service, the DAL and the calls recorded on
 * the fakes. Three of the four tests start with LoadPlate, which puts a plate into loader slot 8.
 */
using System.Reflection;
using Business.Base;
using Business.Base.Interfaces;
using CommonData.Data;
using CommonData.EnumTypes;
using CommonData.Interfaces;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using CommunicationPocos;
using CommunicationRestApi;
using DalFacade.Library;
using DalFacade.Library.Interfaces;
using ErrorManager.Core.ErrorManager.Core;
using ErrorManager.Core.Registering.Factory;
using FeaturesManagement;
using GalvoTro.Injection.Containers.Implementation;
using ILibraries.Parameters;
using Robotic;
using Robotic.IMF;
using Robotic.ImageHelpers;
using Robotic.InputOutputSensors;
using Robotic.Loading;
using Robotic.Optical;
using Robotic.Pressure;
using Robotic.Thermocycler;
using Supervision.Management;
using Supervision.Management.Managers;
using Tests.InstrumentFeatures;
using Xunit;

namespace Tests.Business;

/// <summary>A Fake whose methods also answer the value stored under their name.</summary>
public class Stub : Fake
{
    /// <summary>
    /// Creates a DispatchProxy implementing T whose dispatcher is a Stub, then stores each answer
    /// by member name on the Fake behind it; if a name is given twice, the last value wins.
    /// </summary>
    public static T With<T>(params (string Name, object Value)[] values) where T : class
    {
        var stub = DispatchProxy.Create<T, Stub>();
        foreach (var (name, value) in values) Of(stub).Values[name] = value;
        return stub;
    }

    /// <summary>
    /// Property and event accessors are special-name methods, so only ordinary methods are answered
    /// from Values here. Every accessor, and any method with no stored value, goes to Fake's own
    /// Invoke. For example, GetTemperatureRange on the Thermo1 stub returns (4f, 99f).
    /// </summary>
    protected override object Invoke(MethodInfo method, object[] args)
        => !method.IsSpecialName && Values.TryGetValue(method.Name, out var value) ? value : base.Invoke(method, args);
}

/// <summary>
/// BusinessServices as BusinessBaseBoot registers it, over the supervision as the controller builds
/// it (SQLite database, error manager core, features manager, supervision boot) on stand-in
/// modules. The instrument stand-in is initialised and ready, as the real one is once its licence
/// is accepted.
/// </summary>
public sealed class BusinessServicesTests : IDisposable
{
    /// <summary>
    /// Two steps at 95 and 60, inside the 4 to 99 range of the Thermo1 stub, with loop 1 running
    /// steps 1 to 2 twice.
    /// </summary>
    private const string Thermo = "<ThermoCycle><StepsList><Step Id=\"1\"><Duration>10</Duration><TempHP>95</TempHP><SlopeHP>2</SlopeHP></Step>" +
                                  "<Step Id=\"2\"><Duration>5</Duration><TempHP>60</TempHP><SlopeHP>2</SlopeHP></Step></StepsList>" +
                                  "<LoopsList><Loop Id=\"1\"><NbIter>2</NbIter><IdStartLoop>1</IdStartLoop><IdEndLoop>2</IdEndLoop></Loop></LoopsList></ThermoCycle>";
    /// <summary>
    /// One step at 1000, inside the 0 to 1500 range of the Pressure stub, plus a temperature value
    /// of 25.
    /// </summary>
    private const string Pressure = "<PressureCycle><StepsList><PStep Id=\"1\"><Duration>30</Duration><Pressure>1000</Pressure><Slope>50</Slope></PStep></StepsList>" +
                                    "<Temperature><Duration>60</Duration><Value>25</Value></Temperature></PressureCycle>";
    /// <summary>
    /// One channel at exposure 100, inside the camera stub's 10 to 300 range.
    /// </summary>
    private const string Scan = "<ScanningForm><Channels><Channel IlluminationID=\"1\" ExposureTime=\"100\" /></Channels></ScanningForm>";

    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("business");
    private readonly InjectionContainer _container = new();
    /// <summary>
    /// Answers Ready and ready for all modules, thermocycling and scanning.
    /// RequestAndCancelChipPlateInsertion lowers the licence's lift level count of 8 to 0 to get
    /// the loader-full refusal.
    /// </summary>
    private readonly IGlobalInstrument _instrument = Stub.With<IGlobalInstrument>(("AreAllModulesReady", true), ("InstrumentState", InstrumentState.Ready),
        ("IsReadyForThermocycling", true), ("IsReadyForScanning", true), ("License", new LicenseInfo { LevelsInLiftCount = 8 }));
    /// <summary>
    /// Kept as a Fake so tests can change IsInsertionAreaEmpty between calls; the same object is
    /// the loading module's InsertionArea.
    /// </summary>
    private readonly Fake _insertionArea = Fake.Of(Stub.With<IInsertionArea>(("IsInsertionAreaEmpty", true), ("IsNctInserted", true)));
    private readonly IDalSupervisionFacade _dal;
    private readonly IBusinessServices _business;

    public BusinessServicesTests()
    {
        // The range methods on these stubs give the limits the programs are checked against, and
        // Thermo2 answers TC2 as its id.
        var instrument = Fake.Of(_instrument);
        instrument.Values["Thermo1"] = Stub.With<IThermo>(("IsReady", true), ("GetTemperatureRange", (4f, 99f)));
        instrument.Values["Pressure"] = Stub.With<IPressure>(("GetPressureRange", (0f, 1500f)));
        Fake.Of(_instrument.Thermo2).Values["ThermoID"] = ThermoID.TC2;
        Fake.Of(_instrument.Optical).Values["CameraModule"] = Stub.With<ICameraModule>(("GetRangeExposure", (10d, 300d)));
        Fake.Of(_instrument.Loading).Values["InsertionArea"] = _insertionArea;

        new DalSupervisionBoot().Register(_container);
        // The database is loaded in the temporary folder before the facade is resolved; the test
        // keeps that facade to read chip and plate rows directly.
        _container.Resolve<IDalSupervisionLoader>().Load(new DatabaseParameter(_dir));
        _dal = _container.Resolve<IDalSupervisionFacade>();
        _container.RegisterInstance(_instrument);
        _container.RegisterInstance(_instrument.Loading);
        _container.RegisterInstance(_instrument.Robot);
        _container.RegisterInstance(_instrument.Pressure);
        _container.RegisterInstance(_instrument.Door);
        _container.RegisterInstance(_instrument.ThermoFactory);
        _container.RegisterInstance(_instrument.Optical);
        _container.RegisterInstance(_instrument.LedsBlock);
        // Modules that no test steers are registered as bare fakes.
        _container.RegisterInstance(Fake.Of<IIMF>());
        _container.RegisterInstance(Fake.Of<IInputOutputSensors>());
        _container.RegisterInstance(Fake.Of<IDalRoboticFacade>());
        _container.RegisterInstance(Fake.Of<IImageFileManager>());
        _container.RegisterInstance(Fake.Of<IMetaDataInstrument>());
        new FeaturesBoot().Register(_container);
        new ErrorManagerCoreBoot().Register(_container);
        _container.RegisterInstance<IErrorStrategyFactory>(new ErrorStrategyFactory(_container));
        var supervision = new SupervisionManagementBoot();
        supervision.Register(_container);
        supervision.Initialize(_container);

        new BusinessBaseBoot().Register(_container);
        // xUnit builds the class anew for each test, so each test gets its own container, database
        // and service.
        _business = _container.Resolve<IBusinessServices>();
    }

    public void Dispose()
    {
        // The facade is disposed before its folder is deleted. An IOException from the deletion,
        // such as from a file still in use, is ignored so cleanup doesn't fail the test.
        _dal.Dispose();
        try { _dir.Delete(true); } catch (IOException) { }
    }

    private T Get<T>() => _container.Resolve<T>();

    /// <summary>
    /// Polls every 20 ms for up to 10 seconds, then asserts once more, so a timeout fails the test
    /// instead of returning quietly.
    /// </summary>
    private static void WaitFor(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition() && DateTime.UtcNow < deadline) Thread.Sleep(20);
        Assert.True(condition());
    }

    /// <summary>
    /// Assert.Throws matches the exact type, so any other exception, including a subclass, fails
    /// the test.
    /// </summary>
    private static ErrorCodes Refusal(Action action) => Assert.Throws<ManagedException>(action).Code;

    /// <summary>
    /// The first argument of each SetAreasStates call recorded on the instrument's Imf fake, in
    /// call order.
    /// </summary>
    private List<ImfEvent> PanelStates() => Fake.Of(_instrument.Imf).Calls.Where(c => c.Name == "SetAreasStates").Select(c => (ImfEvent)c.Args[0]).ToList();

    /// <summary>A plate inserted by the user, loaded into the lift through BusinessServices.</summary>
    private long LoadPlate(string chip1, string chip2, string chip3)
    {
        var inserted = new List<NctInsertionStatus>();
        var loaded = new List<List<string>>();
        _business.NCTInserted += (ids, time, status) => inserted.Add(status);
        _business.NCTLoaded += loaded.Add;
        // Raising NCTInserted plays the user placing a plate. Exactly one NewNCT insertion must
        // follow, and the plate's id is then read from the loading location.
        Fake.Of(_instrument.Loading).Raise("NCTInserted", new List<string> { chip1, chip2, chip3 });
        Assert.Equal(NctInsertionStatus.NewNCT, Assert.Single(inserted));
        long nct = long.Parse(_business.GetNctOnLoadingLocation().NCT_ID);

        // Loading reports ready only while the load runs. The wait ends once no manufacturing
        // order is left and the plate is in Slot8. The flag is reset before NctLoadedInTheLift is
        // raised, and NCTLoaded must then report the three barcodes once.
        Fake.Of(_instrument.Loading).Values["IsReady"] = true;
        _business.LoadNCTOnBoard(chip1, chip2, chip3);
        WaitFor(() => _dal.ManufacturingOrdersNotFinished == 0 && _dal.GetNct(nct).LoaderLocationId == LoaderLocation.Slot8);
        Fake.Of(_instrument.Loading).Values["IsReady"] = false;
        Fake.Of(_instrument.Loading).Raise("NctLoadedInTheLift", LoaderLocation.Slot8);
        Assert.Equal(new[] { chip1, chip2, chip3 }, Assert.Single(loaded));
        return nct;
    }

    [Fact]
    public void AssociateStartReadAndCancelJob()
    {
        LoadPlate("C1", "C2", "");
        var job = new JobPoco { JobID = "JOB", Priority = JobPriority.Normal };

        _business.AssociateChipAndProcessings("C1", "JOB", Pressure, Thermo, Pressure, Scan, 0xFF);
        // The chips of one plate share their partition program.
        Assert.Equal(ErrorCodes.XmlPartitionProgramDiffersOnNct, Refusal(() => _business.AssociateChipAndProcessings("C2", "JOB", "", Thermo, Pressure, Scan, 1)));
        // An association with no program at all gives NoXmlProgramDefined. Both refusals leave C2
        // without a job, as checked below.
        Assert.Equal(ErrorCodes.NoXmlProgramDefined, Refusal(() => _business.AssociateChipAndProcessings("C2", "JOB", "", "", "", "", 1)));

        // The job is listed only after StartProcess returns, hence the wait. Once started, the job
        // can't be started again and no chip can join it.
        _business.StartProcess(job);
        WaitFor(() => _business.GetJobs().Any(j => j.JobId == "JOB"));
        Assert.Equal(ErrorCodes.JobAlreadyInProcessCompletedOrFail, Refusal(() => _business.StartProcess(job)));
        Assert.Equal(ErrorCodes.JobAssociationNotAllowedBadJobState, Refusal(() => _business.AssociateChipAndProcessings("C2", "JOB", Pressure, Thermo, Pressure, Scan, 1)));

        // C1 stays NotStarted with its plate not retrievable. C2 keeps NoJobDefined at the second
        // plate position.
        var chips = _business.GetChipsOnBoard().ToDictionary(c => c.Barcode);
        Assert.Equal(("JOB", ChipStatus.NotStarted, false), (chips["C1"].JobID, chips["C1"].ProgressionStatus, chips["C1"].IsNCTRetrievable));
        Assert.Equal((ChipStatus.NoJobDefined, RoboticLocation.NCT_2), (chips["C2"].ProgressionStatus, chips["C2"].PositionOnNCT!.Value));

        _business.CancelJob(job);
        Assert.Equal(ChipStatus.Cancelled, _business.GetChipsOnBoard().Single(c => c.Barcode == "C1").ProgressionStatus);
        Assert.Equal(ErrorCodes.JobNotFound, Refusal(() => _business.CancelJob(new JobPoco { JobID = "NONE" })));
    }

    [Fact]
    public void RequestAndCancelChipPlateInsertion()
    {
        // The second request doesn't reach the panel, which gets WaitNctInsertion once;
        // RetrieveNCT is refused while the request is pending.
        _business.RequestNctInsertion();
        _business.RequestNctInsertion();
        Assert.Equal(new[] { ImfEvent.WaitNctInsertion }, PanelStates());
        Assert.Equal(ErrorCodes.UnloadingRequestWhileWaitingForInsertion, Refusal(() => _business.RetrieveNCT(1)));
        _business.CancelRequestNctInsertion();
        Assert.Equal(ImfEvent.InsertAreaEmpty, PanelStates().Last());

        // Each refusal leaves no request pending: the panel is not asked again.
        _insertionArea.Values["IsInsertionAreaEmpty"] = false;
        Assert.Equal(ErrorCodes.InsertionRequestWhenInsertAreaNotEmpty, Refusal(_business.RequestNctInsertion));
        _insertionArea.Values["IsInsertionAreaEmpty"] = true;
        Get<IFeaturesManager>().SetFeatureInFault(new ManagedException(ErrorCodes.BaseErrorBoardIMF, "panel"), Features.IMF);
        Assert.Equal(ErrorCodes.InsertionRequestWhenLoadingFeatureInFault, Refusal(_business.RequestNctInsertion));
        // Earlier conditions are left in place, so the codes show the order of the checks:
        // loader-full comes before the IMF fault, and a pending ejection comes before both.
        _instrument.License.LevelsInLiftCount = 0;
        Assert.Equal(ErrorCodes.InsertionRequestWhenLoaderFull, Refusal(_business.RequestNctInsertion));
        Get<ILocationManager>().AddNctToEject(1);
        Assert.Equal(ErrorCodes.InsertionRequestWhileWaitingForUnloading, Refusal(_business.RequestNctInsertion));
        // Only the first request's WaitNctInsertion and its cancellation's InsertAreaEmpty reached
        // the panel.
        Assert.Equal(2, PanelStates().Count);
    }

    [Fact]
    public void StopAll_StopsInstrument_CancelsChipsAndInsertionRequest()
    {
        LoadPlate("C1", "C2", "");
        _business.AssociateChipAndProcessings("C1", "JOB", "", "", "", Scan, 1);
        _business.RequestNctInsertion();

        // C1 has a scan-only program and C2 no job, yet both end Cancelled. The pending insertion
        // request is withdrawn, as the panel's last state shows.
        _business.StopAll();

        Assert.Contains(Fake.Of(_instrument).Calls, c => c.Name == "StopAll");
        Assert.All(_business.GetChipsOnBoard(), c => Assert.Equal(ChipStatus.Cancelled, c.ProgressionStatus));
        Assert.Equal(ImfEvent.InsertAreaEmpty, PanelStates().Last());
    }

    [Fact]
    public void InstrumentNotReady_RefusesLoadEjectAndStart()
    {
        long nct = LoadPlate("C1", "", "");
        // Only a scan program, so the optical readiness check applies when the job starts.
        _business.AssociateChipAndProcessings("C1", "JOB", "", "", "", Scan, 1);
        var job = new JobPoco { JobID = "JOB" };

        // Without a licence the instrument stays NotStarted (see GlobalInstrumentTests).
        Fake.Of(_instrument).Values["InstrumentState"] = InstrumentState.NotStarted;
        Assert.Equal(ErrorCodes.Instrument_NotReady, Refusal(() => _business.StartProcess(job)));
        Assert.Equal(ErrorCodes.Instrument_NotReady, Refusal(() => _business.LoadNCTOnBoard("C9", "", "")));
        Assert.Equal(ErrorCodes.Instrument_NotReady, Refusal(_business.ReturnInsertedNCT));
        Assert.Equal(ErrorCodes.Instrument_NotReady, Refusal(() => _business.RetrieveNCT(nct)));

        // Ready, but a chip to scan needs the optical path, and excessive heat blocks any start.
        Fake.Of(_instrument).Values["InstrumentState"] = InstrumentState.Ready;
        Fake.Of(_instrument).Values["IsReadyForScanning"] = false;
        Assert.Equal(ErrorCodes.Instrument_NotReady, Refusal(() => _business.StartProcess(job)));
        Fake.Of(_instrument).Values["IsReadyForScanning"] = true;
        Get<IFeaturesManager>().SetFeatureInFault(new ManagedException(ErrorCodes.InternalTemperatureExcessive, "hot"), Features.InternalTemperatureExcessive);
        Assert.Equal(ErrorCodes.InternalTemperatureExcessive, Refusal(() => _business.StartProcess(job)));
    }
}
