using System.Reflection;
using Business.Base;
using Business.Base.Interfaces;
using CommonData.EnumTypes;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using CommunicationPocos;
using CommunicationRestApi;
using FeaturesManagement;
using Robotic.Loading;
using Robotic.Optical;
using Robotic.Pressure;
using Robotic.Thermocycler;
using Supervision.Management.Managers;
using Tests.InstrumentFeatures;
using Tests.Supervision;
using Xunit;

namespace Tests.Business;

/// <summary>A Fake whose methods also answer the value stored under their name.</summary>
public class Stub : Fake
{
    public static T With<T>(params (string Name, object Value)[] values) where T : class
    {
        var stub = DispatchProxy.Create<T, Stub>();
        foreach (var (name, value) in values) Of(stub).Values[name] = value;
        return stub;
    }

    protected override object Invoke(MethodInfo method, object[] args)
        => !method.IsSpecialName && Values.TryGetValue(method.Name, out var value) ? value : base.Invoke(method, args);
}

/// <summary>
/// BusinessServices as BusinessBaseBoot registers it, over the supervision rig (real database,
/// features and supervision managers; stand-in modules). The instrument stand-in is ready, as the
/// real one is once its licence is accepted.
/// </summary>
public sealed class BusinessServicesTests : IDisposable
{
    private const string Thermo = "<ThermoCycle><StepsList><Step Id=\"1\"><Duration>10</Duration><TempHP>95</TempHP><SlopeHP>2</SlopeHP></Step>" +
                                  "<Step Id=\"2\"><Duration>5</Duration><TempHP>60</TempHP><SlopeHP>2</SlopeHP></Step></StepsList>" +
                                  "<LoopsList><Loop Id=\"1\"><NbIter>2</NbIter><IdStartLoop>1</IdStartLoop><IdEndLoop>2</IdEndLoop></Loop></LoopsList></ThermoCycle>";
    private const string Pressure = "<PressureCycle><StepsList><PStep Id=\"1\"><Duration>30</Duration><Pressure>1000</Pressure><Slope>50</Slope></PStep></StepsList>" +
                                    "<Temperature><Duration>60</Duration><Value>25</Value></Temperature></PressureCycle>";
    private const string Scan = "<ScanningForm><Channels><Channel IlluminationID=\"1\" ExposureTime=\"100\" /></Channels></ScanningForm>";

    private readonly SupervisionRig _rig = new();
    private readonly Fake _instrument, _insertionArea;
    private readonly IBusinessServices _business;

    public BusinessServicesTests()
    {
        _instrument = Fake.Of(_rig.Instrument);
        _instrument.Values["InstrumentState"] = InstrumentState.Ready;
        _instrument.Values["IsReadyForThermocycling"] = _instrument.Values["IsReadyForScanning"] = true;
        _instrument.Values["Thermo1"] = Stub.With<IThermo>(("IsReady", true), ("GetTemperatureRange", (4f, 99f)));
        _instrument.Values["Pressure"] = Stub.With<IPressure>(("GetPressureRange", (0f, 1500f)));
        Fake.Of(_rig.Instrument.Optical).Values["CameraModule"] = Stub.With<ICameraModule>(("GetRangeExposure", (10d, 300d)));
        var area = Stub.With<IInsertionArea>(("IsInsertionAreaEmpty", true), ("IsNctInserted", true));
        Fake.Of(_rig.Loading).Values["InsertionArea"] = area;
        _insertionArea = Fake.Of(area);

        new BusinessBaseBoot().Register(_rig.Container);
        _business = _rig.Get<IBusinessServices>();
    }

    public void Dispose() => _rig.Dispose();

    private static ErrorCodes Refusal(Action action) => Assert.Throws<ManagedException>(action).Code;

    private List<ImfEvent> PanelStates() => Fake.Of(_rig.Instrument.Imf).Calls.Where(c => c.Name == "SetAreasStates").Select(c => (ImfEvent)c.Args[0]).ToList();

    /// <summary>A plate inserted by the user, loaded into the lift through BusinessServices.</summary>
    private long LoadPlate(string chip1, string chip2, string chip3)
    {
        var inserted = new List<NctInsertionStatus>();
        var loaded = new List<List<string>>();
        _business.NCTInserted += (ids, time, status) => inserted.Add(status);
        _business.NCTLoaded += loaded.Add;
        Fake.Of(_rig.Loading).Raise("NCTInserted", new List<string> { chip1, chip2, chip3 });
        Assert.Equal(NctInsertionStatus.NewNCT, Assert.Single(inserted));
        long nct = long.Parse(_business.GetNctOnLoadingLocation().NCT_ID);

        _rig.Ready(_rig.Loading);
        _business.LoadNCTOnBoard(chip1, chip2, chip3);
        SupervisionRig.WaitFor(() => _rig.Dal.ManufacturingOrdersNotFinished == 0 && _rig.Dal.GetNct(nct).LoaderLocationId == LoaderLocation.Slot8);
        Fake.Of(_rig.Loading).Values["IsReady"] = false;
        Fake.Of(_rig.Loading).Raise("NctLoadedInTheLift", LoaderLocation.Slot8);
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
        Assert.Equal(ErrorCodes.NoXmlProgramDefined, Refusal(() => _business.AssociateChipAndProcessings("C2", "JOB", "", "", "", "", 1)));

        foreach (var f in _rig.Get<IFeaturesManager>().GetFeatures(FeatureStatus.InFault)) Console.WriteLine($"DBG {f.Feature} {f.ReasonInFault?.Code} {f.ReasonInFault?.Message}");
        Console.WriteLine($"DBG {_rig.Instrument.InstrumentState}");
        _business.StartProcess(job);
        SupervisionRig.WaitFor(() => _business.GetJobs().Any(j => j.JobId == "JOB"));
        Assert.Equal(ErrorCodes.JobAlreadyInProcessCompletedOrFail, Refusal(() => _business.StartProcess(job)));
        Assert.Equal(ErrorCodes.JobAssociationNotAllowedBadJobState, Refusal(() => _business.AssociateChipAndProcessings("C2", "JOB", Pressure, Thermo, Pressure, Scan, 1)));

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
        _rig.Get<IFeaturesManager>().SetFeatureInFault(new ManagedException(ErrorCodes.BaseErrorBoardIMF, "panel"), Features.IMF);
        Assert.Equal(ErrorCodes.InsertionRequestWhenLoadingFeatureInFault, Refusal(_business.RequestNctInsertion));
        _rig.Instrument.License.LevelsInLiftCount = 0;
        Assert.Equal(ErrorCodes.InsertionRequestWhenLoaderFull, Refusal(_business.RequestNctInsertion));
        _rig.Get<ILocationManager>().AddNctToEject(1);
        Assert.Equal(ErrorCodes.InsertionRequestWhileWaitingForUnloading, Refusal(_business.RequestNctInsertion));
        Assert.Equal(2, PanelStates().Count);
    }

    [Fact]
    public void StopAll_StopsInstrument_CancelsChipsAndInsertionRequest()
    {
        LoadPlate("C1", "C2", "");
        _business.AssociateChipAndProcessings("C1", "JOB", "", "", "", Scan, 1);
        _business.RequestNctInsertion();

        _business.StopAll();

        Assert.Contains(_instrument.Calls, c => c.Name == "StopAll");
        Assert.All(_business.GetChipsOnBoard(), c => Assert.Equal(ChipStatus.Cancelled, c.ProgressionStatus));
        Assert.Equal(ImfEvent.InsertAreaEmpty, PanelStates().Last());
    }

    [Fact]
    public void InstrumentNotReady_RefusesLoadEjectAndStart()
    {
        long nct = LoadPlate("C1", "", "");
        _business.AssociateChipAndProcessings("C1", "JOB", "", "", "", Scan, 1);
        var job = new JobPoco { JobID = "JOB" };

        // Without a licence the instrument stays NotStarted (see GlobalInstrumentTests).
        _instrument.Values["InstrumentState"] = InstrumentState.NotStarted;
        Assert.Equal(ErrorCodes.Instrument_NotReady, Refusal(() => _business.StartProcess(job)));
        Assert.Equal(ErrorCodes.Instrument_NotReady, Refusal(() => _business.LoadNCTOnBoard("C9", "", "")));
        Assert.Equal(ErrorCodes.Instrument_NotReady, Refusal(_business.ReturnInsertedNCT));
        Assert.Equal(ErrorCodes.Instrument_NotReady, Refusal(() => _business.RetrieveNCT(nct)));

        // Ready, but a chip to scan needs the optical path, and excessive heat blocks any start.
        _instrument.Values["InstrumentState"] = InstrumentState.Ready;
        _instrument.Values["IsReadyForScanning"] = false;
        Assert.Equal(ErrorCodes.Instrument_NotReady, Refusal(() => _business.StartProcess(job)));
        _instrument.Values["IsReadyForScanning"] = true;
        _rig.Get<IFeaturesManager>().SetFeatureInFault(new ManagedException(ErrorCodes.InternalTemperatureExcessive, "hot"), Features.InternalTemperatureExcessive);
        Assert.Equal(ErrorCodes.InternalTemperatureExcessive, Refusal(() => _business.StartProcess(job)));
    }
}
