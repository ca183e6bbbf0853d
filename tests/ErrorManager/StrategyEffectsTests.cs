/*
 * Runs error strategies against the real features manager and data layer of SupervisionRig, then
 * checks their effects on feature statuses, chip states and instrument calls. The constructor
 * registers and loads ErrorManagerLibrary into the rig's container. Each test throws a
 * ManagedException inside Handle, with a context that may carry a manufacturing order whose data
 * the strategy reads.
 */
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using CommonException.Layers;
using DalFacade.Library.Interfaces.SupervisionPoco;
using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;
using ErrorManager.Library;
using FeaturesManagement;
using Robotic;
using Supervision.Management.ManufacturingOrders;
using Tests.Business;
using Tests.InstrumentFeatures;
using Tests.SupervisionManagement;
using Xunit;

namespace Tests.ErrorManagerStrategies;

/// <summary>FIN and FTH strategies, as ErrorManagerLibrary registers them, over the supervision rig.</summary>
public sealed class StrategyEffectsTests : IDisposable
{
    /// <summary>
    /// Owns the container, DAL and fake instrument; it is disposed in Dispose.
    /// </summary>
    private readonly SupervisionRig _rig = new();
    private readonly IErrorManager _manager;
    private readonly IFeaturesManager _features;

    public StrategyEffectsTests()
    {
        var library = new ErrorManagerLibrary();
        library.Register(_rig.Container);
        library.Load(_rig.Container);
        _manager = _rig.Get<IErrorManager>();
        _features = _rig.Get<IFeaturesManager>();
    }

    public void Dispose() => _rig.Dispose();

    [Fact]
    public void FIN011_PutsInstrumentInFault_StopsRobotics_AndContinues()
    {
        // Under ExecuteNomenclatureContext, Handle returns without throwing.
        _manager.Handle(() => throw new ManagedException(ErrorCodes.FIN_LOADING_MODULE_OUT_DR_OPEN, "door"), new ErrorContext(ContextReference.ExecuteNomenclatureContext));

        var instrument = _features.GetFeature(Features.Instrument);
        Assert.Equal((FeatureStatus.InFault, ErrorCodes.FIN_LOADING_MODULE_OUT_DR_OPEN), (instrument.Status, instrument.ReasonInFault.Code));
        // The rig's instrument is a Fake, so its recorded calls show that StopAll was issued.
        Assert.Contains(Fake.Of(_rig.Instrument).Calls, c => c.Name == "StopAll");
    }

    [Fact]
    public void FTH001_FaultsTheOrdersHeatingPlates_AndFailsTheChipOnAnUnmanagedPlate()
    {
        // Two chips, H1 and H2, are placed on TC2 benches 1 and 2, both amplifying, in the NCT
        // created here.
        var nct = _rig.Dal.CreateNct(new List<string> { "H1", "H2", "" });
        foreach (var (chip, bench) in new[] { ("H1", RoboticLocation.TC2_1), ("H2", RoboticLocation.TC2_2) })
            _rig.Dal.CreateChipDal(new ChipDal(chip, null, ChipType.Ruby, nct.Id, null, null, null, null, ChipState.Amplifying,
                bench, RoboticLocation.NCT_1, null, null, null, null, null, null, new(), false));
        // Only the first heating plate of TC2 is no longer managed.
        var instrument = Stub.With<IGlobalInstrument>(("GetManagedHeatingPlates", new List<bool> { false, true, true }));
        // Registered over the rig's instrument, so the strategy resolves this one.
        _rig.Container.RegisterInstance(instrument);
        var order = new ManufacturingOrder(null);
        // The order names TC2 in its ThermocyclerId data, so TC2's plates are the ones put in
        // fault.
        order.ManufacturingOrderDatas.Add(new ManufacturingOrderData { Name = OrderDataName.ThermocyclerId, Value = "TC2" });

        // The code comes from the data-layer set; the ManufacturingOrder context with this order
        // selects the strategy.
        _manager.Handle(() => throw new ManagedException(DataLayerPoco.ChipIdUpdateFailed, "chip"), new ErrorContext(ContextReference.ManufacturingOrder, order));

        Assert.Equal((FeatureStatus.InFault, FeatureStatus.Available),
            (_features.GetFeature(Features.HeatingPlatesTC2).Status, _features.GetFeature(Features.HeatingPlatesTC1).Status));
        // Only H1, on the unmanaged plate, fails; H2 on plate 2 keeps amplifying.
        Assert.Equal((ChipState.Failed, ChipState.Amplifying), (_rig.Dal.GetChipsByBarcode("H1").State, _rig.Dal.GetChipsByBarcode("H2").State));
        var stop = Assert.Single(Fake.Of(instrument).Calls, c => c.Name == "StopHeatingPlateRegulation");
        // Regulation is stopped exactly once, for HP1 of TC2, which is the false entry in the
        // list.
        Assert.Equal(new object[] { HeatingPlateID.HP1, ThermoID.TC2 }, stop.Args);
    }

    [Theory]
    [InlineData(ErrorCodes.TwoNctInsertedAtSameTime, false)]
    [InlineData(ErrorCodes.FLM_GRIPPER_ALARM_FROM_HOME_SWITCH, true)]
    [InlineData(ErrorCodes.FLM_GRIPPER_ALARM_COLLISION, true)]
    public void FLM_OnAnOrderWithoutNctId_RunsTheWholeStrategy(ErrorCodes code, bool stops)
    {
        // FLM007 ejects the NCT behind, FLM009 unclamps and FLM011 unclamps and ejects; an order
        // that carries no NCT id has nothing to move.
        var error = Record.Exception(() => _manager.Handle(() => throw new ManagedException(code, "nct"), new ErrorContext(ContextReference.CancelNCTContext, new ManufacturingOrder(null))));

        Assert.Equal(stops ? typeof(HandledErrorException) : null, error?.GetType());
        if (stops)
            Assert.Equal(FeatureStatus.InFault, _features.GetFeature(Features.LoadingChipPlateRemoved).Status);
    }
}
