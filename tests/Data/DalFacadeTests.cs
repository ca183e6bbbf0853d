/*
 * Exercises the supervision and robotic data-access facades against database files created in a
 * temporary folder that belongs to one test instance. Each test loads a loader with a
 * DatabaseParameter for that folder and then builds a facade over it, either directly or through
 * an injection container. It writes through the facade and reads the data back, sometimes through
 * a second facade over the same folder to show the data reached the file. The last tests hide or
 * withhold the folder so the first open fails, then check that the same facade works once the
 * folder is back.
 */
using CommonDataEnumTypes;
using DalFacade.Library;
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;
using GalvoTro.Injection.Containers.Implementation;
using ILibraries.Parameters;
using Xunit;

namespace Tests.Data;

public sealed class DalFacadeTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own empty folder; Dispose
    /// deletes it recursively along with any database written there.
    /// </summary>
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("dal");

    public void Dispose() => _dir.Delete(true);

    /// <summary>
    /// The loader is loaded before the facade is built over it; each call makes a new loader and
    /// facade over the same folder, which is how tests check what was persisted.
    /// </summary>
    private DalSupervisionFacade Supervision()
    {
        var loader = new DalSupervisionLoader();
        loader.Load(new DatabaseParameter(_dir));
        return new DalSupervisionFacade(loader);
    }

    [Fact]
    public void SupervisionDatabaseIsBuiltWhenMissingThenConnects()
    {
        // The fresh folder holds no Supervision.db yet, so the first Supervision() call has to
        // create it.
        Assert.False(File.Exists(Path.Combine(_dir.FullName, "Supervision.db")));
        using (var facade = Supervision())
        {
            // A count of zero shows the newly built database answers queries and holds no orders.
            Assert.Equal(0, facade.ManufacturingOrdersNotFinished);
        }
        // Second load finds the file: it is kept, not rebuilt, and passes the version check.
        using var again = Supervision();
        var prepare = again.GetNomenclatureByActionName(RequestActionName.StartPrepareThermocycler);
        Assert.Equal(WorkActionName.BeginPrepareThermocycler, prepare.WorkActionName);
        // Four children under the prepare-thermocycler nomenclature show the built database
        // already contains nomenclature rows.
        Assert.Equal(4, again.GetNomenclaturesByParentId(prepare.Id).Count);
    }

    [Fact]
    public void ChipAndManufacturingOrderReadBack()
    {
        using var facade = Supervision();
        // The apostrophe here, like the quotes in the job name, checks that quoted values are
        // stored and matched exactly as given.
        const string barCode = "CH'1";
        // Only the first of the three entries holds a barcode.
        var nct = facade.CreateNct(new List<string> { barCode, "", "" });
        // Local factory, so the created chip and the associated chip share every field except the
        // job id.
        IChipDal Chip(string? job) => new ChipDal(barCode, null, ChipType.Ruby, nct.Id, "PAS", job, "amp", "scan",
            ChipState.NoJobDefined, RoboticLocation.Loader, RoboticLocation.NCT_1, 3, null, null,
            ChipFlags.NotDone, ChipFlags.NotDone, ChipFlags.NotDone, new Dictionary<string, ChipFlags>(), false);
        facade.CreateChipDal(Chip(null));
        facade.AssociateChipJobNct(Chip("Run 'A'"), new JobDal("Run 'A'"), nct);

        var chip = facade.GetChipsByBarcode(barCode);
        Assert.Equal(("Run 'A'", RoboticLocation.NCT_1, JobStep.Partition | JobStep.Amplification | JobStep.Scan),
            (chip.JobId, chip.OriginalLocation!.Value, chip.JobSteps!.Value));
        Assert.Equal(barCode, Assert.Single(facade.GetChipsByJob("Run 'A'")).BarCode);
        // A prefix of "Run 'A'" matches no chip, so lookup by job is an exact match.
        Assert.Empty(facade.GetChipsByJob("Run "));

        var mo = facade.GetNomenclatureByActionName(RequestActionName.StartScanChip);
        // The order is tied to the scan-chip nomenclature and starts as CREATED, so it counts as
        // not finished.
        long id = facade.CreateManufacturingOrder(new ManufacturingOrderDal(DateTime.Now, mo.Id, ManufacturingOrderStatus.CREATED));
        Assert.Equal(1, facade.ManufacturingOrdersNotFinished);
        // The update carries the id returned by the create; status DONE removes the order from the
        // not-finished count.
        facade.UpdateManufacturingOrder(new ManufacturingOrderDal(id, DateTime.Now, DateTime.Now, ManufacturingOrderStatus.DONE, null));
        Assert.Equal(0, facade.ManufacturingOrdersNotFinished);
    }

    [Fact]
    public void ChipHistoryReadsTheJobName()
    {
        using var facade = Supervision();
        var nct = facade.CreateNct(new List<string> { "C1", "", "" });
        IChipDal Chip(string? job) => new ChipDal("C1", null, ChipType.Ruby, nct.Id, "PAS", job, null, null,
            ChipState.NoJobDefined, RoboticLocation.Loader, RoboticLocation.NCT_1, 3, null, null,
            ChipFlags.NotDone, ChipFlags.NotDone, ChipFlags.NotDone, new Dictionary<string, ChipFlags>(), false);
        facade.CreateChipDal(Chip(null));
        facade.AssociateChipJobNct(Chip("Run"), new JobDal("Run"), nct);
        // History is returned in creation order: first the record without a job from
        // CreateChipDal, then the one with "Run" from the association.
        Assert.Equal(new string?[] { null, "Run" }, facade.GetChipsHistory(new List<string> { "C1" }).Select(h => h.JobId));
    }

    [Fact]
    public void RefusedLiftSlotLeavesLaterWritesCommitted()
    {
        using var facade = Supervision();
        var nct = facade.CreateNct(new List<string> { "", "", "" });
        // InsertPosition is refused with an exception; the test then checks that a later valid
        // write is not lost along with it.
        Assert.ThrowsAny<Exception>(() => facade.SetNctLiftSlot(nct.Id, LoaderLocation.InsertPosition));
        facade.SetNctLiftSlot(nct.Id, LoaderLocation.Slot2);
        using var other = Supervision();
        // A second facade over the same folder reads Slot2, so the accepted write reached the
        // file.
        Assert.Equal(LoaderLocation.Slot2, other.GetNct(nct.Id).OriginalLiftSlotId);
    }

    [Fact]
    public void RoboticParametersRoundTrip()
    {
        // Through the boot, as the robotic library does: the loader it loads is the one the facade gets.
        var container = new InjectionContainer();
        // Register binds both IDalRoboticLoader and IDalRoboticFacade; the resolved loader is
        // loaded before the facade is resolved and used.
        new DalRoboticBoot().Register(container);
        container.Resolve<IDalRoboticLoader>().Load(new DatabaseParameter(_dir));
        using var facade = container.Resolve<IDalRoboticFacade>();
        // Nothing has been set in the new folder, so the location reads as null.
        Assert.Null(facade.GetChipInPinchReturnLocation());
        facade.SetChipInPinchReturnLocation(RoboticLocation.WorkingTray_2);
        // The second set overwrites the first; only WorkingTray_3 is read back.
        facade.SetChipInPinchReturnLocation(RoboticLocation.WorkingTray_3);
        facade.SetZOffsetDropHeldChip(1.5f);
        facade.SetInstrumentMode(InstrumentMode.Service);
        Assert.Equal(RoboticLocation.WorkingTray_3, facade.GetChipInPinchReturnLocation());
        Assert.Equal(1.5f, facade.GetZOffsetDropHeldChip());
        Assert.Equal(InstrumentMode.Service, facade.GetInstrumentMode());
        // Setting null clears the location back to the empty state seen at the start.
        facade.SetChipInPinchReturnLocation(null);
        Assert.Null(facade.GetChipInPinchReturnLocation());
    }

    [Fact]
    public void RoboticParametersOpenAgainAfterAFailedOpen()
    {
        // The folder is missing at the first read, so the open fails; once it exists, reads work.
        var folder = new DirectoryInfo(Path.Combine(_dir.FullName, "later"));
        var container = new InjectionContainer();
        new DalRoboticBoot().Register(container);
        // The parameter names a folder that does not exist yet, and loading alone does not throw.
        container.Resolve<IDalRoboticLoader>().Load(new DatabaseParameter(folder));
        using var facade = container.Resolve<IDalRoboticFacade>();
        // The first read is where the open happens, and it throws because the folder is missing.
        Assert.ThrowsAny<Exception>(() => facade.GetFlagFBF007());
        folder.Create();
        // Once the folder exists, the same facade writes and reads, so the failed open is not
        // kept.
        facade.SetFlagFBF007(true);
        Assert.True(facade.GetFlagFBF007());
    }

    [Fact]
    public void SupervisionConnectsAgainAfterAFailedOpen()
    {
        // The built database's folder is away at the first read, so the open fails; once it is back,
        // the same facade reads it.
        var folder = Directory.CreateDirectory(Path.Combine(_dir.FullName, "db")).FullName;
        var loader = new DalSupervisionLoader();
        loader.Load(new DatabaseParameter(new DirectoryInfo(folder)));
        using var facade = new DalSupervisionFacade(loader);
        // The database was built during Load; moving its folder away makes the next open fail.
        Directory.Move(folder, folder + "_away");
        Assert.ThrowsAny<Exception>(() => facade.ManufacturingOrdersNotFinished);
        Directory.Move(folder + "_away", folder);
        // With the folder back in place, the same facade opens it and reports zero orders.
        Assert.Equal(0, facade.ManufacturingOrdersNotFinished);
    }
}
