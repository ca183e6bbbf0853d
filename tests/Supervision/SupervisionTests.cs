using CommonDataEnumTypes;
using CommonException;
using CommonData.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;
using ErrorManager.Core.Handler;
using FeaturesManagement;
using Supervision.Management;
using Supervision.Management.ETA;
using Supervision.Management.Managers;
using Supervision.Management.RequestAction;
using Supervision.Management.WorkActions;
using Robotic.Pressure;
using Tests.InstrumentFeatures;
using Xunit;

namespace Tests.SupervisionManagement;

public sealed class SupervisionTests : IDisposable
{
    // 60 s at temperature, two 20 s ramps (1000 mbar at 50 mbar/s) and two 30 s plateaus: 160 s.
    private const string Pressure =
        "<PressureCycle><StepsList>" +
        "<PStep Id=\"1\"><Duration>30</Duration><Pressure>1000</Pressure><Slope>50</Slope></PStep>" +
        "<PStep Id=\"2\"><Duration>30</Duration><Pressure>0</Pressure><Slope>50</Slope></PStep>" +
        "</StepsList><Temperature><Duration>60</Duration><Value>25</Value></Temperature></PressureCycle>";

    // From 25 °C: steps 1,2,3,2,3 = (35+10+3) + (17.5+5+3) + 3 × (6+5+3) = 115.5, rounded to 116 s.
    private const string Thermo =
        "<ThermoCycle><StepsList>" +
        "<Step Id=\"1\"><Duration>10</Duration><TempHP>95</TempHP><SlopeHP>2</SlopeHP></Step>" +
        "<Step Id=\"2\"><Duration>5</Duration><TempHP>60</TempHP><SlopeHP>2</SlopeHP></Step>" +
        "<Step Id=\"3\"><Duration>5</Duration><TempHP>72</TempHP><SlopeHP>2</SlopeHP></Step>" +
        "</StepsList><LoopsList>" +
        "<Loop Id=\"1\"><NbIter>2</NbIter><IdStartLoop>2</IdStartLoop><IdEndLoop>3</IdEndLoop></Loop>" +
        "</LoopsList></ThermoCycle>";

    private readonly SupervisionRig _rig = new();

    public void Dispose() => _rig.Dispose();

    /// <summary>Inserts a chip plate and has the supervision load it into the lift.</summary>
    private INctDal Load(params string[] chips)
    {
        var nct = _rig.Dal.CreateNct(chips.ToList());
        _rig.Ready(_rig.Loading);
        new StartLoadNctToLift(_rig.Get<IManufacturingOrderGenerator>()).Request(nct.Id, chips.ToList());
        SupervisionRig.WaitFor(() => _rig.Dal.ManufacturingOrdersNotFinished == 0 && _rig.Dal.GetChipsByNct(nct.Id).Count == chips.Count(c => c != ""));
        return _rig.Dal.GetNct(nct.Id);
    }

    /// <summary>Associates every chip of the plate with a thermocycling job, as the business layer does.</summary>
    private void Associate(INctDal nct, string job)
    {
        var withPrograms = new NctDal(nct.Id, nct.LoaderLocationId, nct.OriginalLiftSlotId, nct.InProcess, null, null, Pressure, Pressure, 7);
        foreach (var chip in _rig.Dal.GetChipsByNct(nct.Id))
            _rig.Dal.AssociateChipJobNct(new ChipDal(chip.BarCode, null, ChipType.Ruby, nct.Id, "PAR", job, Thermo, null,
                ChipState.NotStarted, chip.CurrentLocation, chip.OriginalLocation, null, null, null,
                ChipFlags.NotDone, ChipFlags.NotDone, ChipFlags.NotDone, new Dictionary<string, ChipFlags>(), false), new JobDal(job), withPrograms);
    }

    [Fact]
    public void LoadRequest_RunsMoveIntoLiftToTheEndStateInDatabase()
    {
        var nct = Load("C1", "C2", "C3");

        // The highest free level of the lift is booked, and the move runs on the loading stand-in.
        Assert.Equal(LoaderLocation.Slot8, nct.LoaderLocationId);
        Assert.Contains(Fake.Of(_rig.Loading).Calls, c => c.Name == "MoveNctFromInsertToLoader" && (LoaderLocation)c.Args[0] == LoaderLocation.Slot8);
        var chips = _rig.Dal.GetChipsByNct(nct.Id).OrderBy(c => c.BarCode).ToList();
        Assert.All(chips, c => Assert.Equal((ChipState.NoJobDefined, RoboticLocation.Loader), (c.State, c.CurrentLocation!.Value)));
        Assert.Equal(new[] { RoboticLocation.NCT_1, RoboticLocation.NCT_2, RoboticLocation.NCT_3 }, chips.Select(c => c.OriginalLocation!.Value));
    }

    [Fact]
    public void PriorityManager_PreparesTheHighPriorityJobFirst()
    {
        var normal = Load("N1", "", "");
        var high = Load("H1", "", "");
        Associate(normal, "normal");
        Associate(high, "high");
        var priority = _rig.Get<IPriorityManager>();

        // Lids open: the jobs are ranked but nothing can start yet.
        Fake.Of(_rig.Sensors).Values["ClosedLid1Sensor"] = LidStatus.NotClosed;
        priority.AddJobAndStartProcess(new JobToProcess("normal", JobPriority.Normal));
        priority.AddJobAndStartProcess(new JobToProcess("high", JobPriority.High));
        Assert.Equal(new[] { "high", "normal" }, priority.GetJobsToProcess().Select(j => j.JobId));

        Fake.Of(_rig.Sensors).Values["ClosedLid1Sensor"] = LidStatus.Closed;
        Assert.True(priority.DetermineNextRequestAction());

        var location = _rig.Get<ILocationManager>();
        Assert.Equal(InProcessNctRequestAction.PrepareLoadThermo, _rig.Dal.GetNct(high.Id).InProcess);
        Assert.Equal(InProcessNctRequestAction.NoProcess, _rig.Dal.GetNct(normal.Id).InProcess);
        Assert.Equal(ThermoID.TC1, location.GetBookedThermocyclerByNct(high.Id));
        Assert.Null(location.GetBookedThermocyclerByNct(normal.Id));
        // Once started, a job is no longer pending: its priority is frozen.
        Assert.Throws<ManagedException>(() => priority.ChangeJobPriority("high", JobPriority.Normal));
    }

    [Fact]
    public void ProcessedJob_TreesRunFromPreparationIntoThermocycling()
    {
        var nct = Load("T1", "", "");
        Associate(nct, "pcr");
        _rig.Ready(_rig.Robot);
        _rig.Ready(_rig.Instrument.Thermo1);

        new StartProcessJob(_rig.Get<IManufacturingOrderGenerator>()).Request("pcr", JobPriority.Normal);

        // Prepare (partition set-up, lid opened, plate to the tray), load the chip, then close and
        // lock: the run waits for the lock sensors, which the stand-ins never report locked.
        SupervisionRig.WaitFor(() => _rig.Dal.GetNct(nct.Id).InProcess == InProcessNctRequestAction.Thermocycling && _rig.Dal.ManufacturingOrdersNotFinished == 2);
        Assert.Contains(Fake.Of(_rig.Instrument.Thermo1).Calls, c => c.Name == "SetActivationStates" && (bool)c.Args[2]);
        Assert.Contains(Fake.Of(_rig.Loading).Calls, c => c.Name == "MoveNctFromSlotToWa");
        Assert.Equal(new[] { "MoveLid Open", "MoveChip TC1_1", "MoveLid Close" },
            Fake.Of(_rig.Robot).Calls.Where(c => c.Name is "MoveLid" or "MoveChip").Select(c => $"{c.Name} {c.Args[1]}"));
        Assert.Contains(Fake.Of(_rig.Get<IPressure>()).Calls, c => c.Name == "ThermocyclerLidLock" && (bool)c.Args[1]);
        var chip = _rig.Dal.GetChipsByNct(nct.Id).Single();
        Assert.Equal((ChipState.WaitForThermocycling, RoboticLocation.TC1_1), (chip.State, chip.CurrentLocation!.Value));
    }

    [Fact]
    public void JobCancelledMidway_EndsCancelled()
    {
        var nct = Load("X1", "X2", "");
        Associate(nct, "run");
        var location = _rig.Get<ILocationManager>();
        foreach (var state in new[] { ChipState.WaitForThermocycling, ChipState.Partitioning, ChipState.Amplifying })
            location.UpdateChipStatus("X1", state);
        // A state never goes back.
        Assert.Throws<ManagedException>(() => location.UpdateChipStatus("X1", ChipState.Partitioning));

        // Cancelling the job fails its chips with the cancelled mark; the end of the run changes nothing.
        foreach (var chip in _rig.Dal.GetChipsByJob("run"))
            location.UpdateChipStatus(chip.BarCode, ChipState.Failed, true);
        location.UpdateChipStatus("X1", ChipState.Thermocycled);

        Assert.All(_rig.Dal.GetChipsByJob("run"), c => Assert.Equal((ChipState.Failed, true), (c.State, c.Cancelled)));
        Assert.True(location.IsNctChipsCompletedOrFailOrNoJob(nct.Id));
        Assert.Equal(InProcessNctRequestAction.NoProcess, location.GetNextNctAction(nct.Id, "run"));
    }

    [Fact]
    public void PlannedJob_EtaIsComputedFromItsProgramSteps()
    {
        var nct = Load("E1", "", "");
        Associate(nct, "eta");
        var planner = _rig.Get<IEstimTimeManager>();
        var before = DateTime.Now;

        planner.UpdatePriorityList(new List<(INctDal, string)> { (_rig.Dal.GetNct(nct.Id), "eta") });

        // Load 25 s + partition 160 s + amplification 116 s + release 160 s + unload 35 s.
        var eta = planner.GetChipETA("E1");
        Assert.NotNull(eta);
        Assert.InRange((eta!.Value - before).TotalSeconds, 496 - 2, 496 + 2);
        Assert.Null(planner.GetChipETA("unknown"));
    }

    [Fact]
    public void ReenabledThermocycler_IsPlannedAgain()
    {
        var first = Load("R1", "", "");
        var second = Load("R2", "", "");
        Associate(first, "one");
        Associate(second, "two");
        var planner = _rig.Get<IEstimTimeManager>();

        // TC1 disabled at one start, enabled again at the next.
        planner.UpdateThermocycleAvailability(true, false);
        planner.UpdateThermocycleAvailability(false, false);
        planner.UpdatePriorityList(new List<(INctDal, string)> { (_rig.Dal.GetNct(first.Id), "one"), (_rig.Dal.GetNct(second.Id), "two") });

        // The two jobs run on both thermocyclers at once: the second waits 35 s for the robot to unload the first, not a whole cycle.
        var gap = planner.GetChipETA("R2")!.Value - planner.GetChipETA("R1")!.Value;
        Assert.InRange(gap.TotalSeconds, 35 - 2, 35 + 2);
    }

    [Fact]
    public void Bookings_KeepWhatTheNctAlreadyHeld_AndOrdersWithoutAThermocyclerAreRefused()
    {
        var location = _rig.Get<ILocationManager>();
        Assert.True(location.BookWorkingTrayAndThermocycle(1, out _));
        location.UnbookWorkingTray(1);
        Assert.Equal(2, location.BookWorkingTray(2));
        // The tray is taken by nct 2: the combined booking fails, and nct 1 keeps its thermocycler.
        Assert.False(location.BookWorkingTrayAndThermocycle(1, out _));
        Assert.Equal(ThermoID.TC1, location.GetBookedThermocyclerByNct(1));
        location.UnbookWorkingTray(2);

        var unload = new BeginUnloadThermocycler(_rig.Get<IErrorManager>(), _rig.Dal, Fake.Of<IManufacturingOrderDatasManager>(),
            _rig.Get<IEstimTimeManager>(), location, _rig.Get<IFeaturesManager>());
        Assert.False(unload.Prerequisite(Fake.Of<IManufacturingOrder>()));
    }

    [Fact]
    public void EstimTask_FailsOnlyWhenItsOwnChipsHaveFailed()
    {
        var planner = new GalvoTro.TaskPlanner.TaskPlanner();
        var task = new EstimTask(planner) { ChipsBarCode = { "A" } };
        var other = new EstimTask(planner) { ChipsBarCode = { "B" } };
        planner.Add(task);
        planner.Add(other);
        Assert.False(task.IsTaskFailed());

        planner.Assign(other, new EstimResource { ResourceType = EstimResourceType.Chip, Name = "B", ChipState = ChipState.Failed });
        Assert.False(task.IsTaskFailed());
        Assert.True(other.IsTaskFailed());
    }
}
