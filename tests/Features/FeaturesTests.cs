/*
 * Drives FeaturesManager through fake hardware modules and checks how faults, warnings and
 * acknowledgements change feature status, level and acknowledgeability, and what is sent to the
 * IMF panel. The Fake proxy stands in for every interface. A nested module property such as Door
 * or Robot is created on first read and cached, so the manager and the test hold the same object
 * and the test can raise the events the manager subscribed to. Acknowledgement results are polled
 * with WaitFor. A small gRPC client forwards each features method through ServerCall to check the
 * served list and the status changes pushed to it.
 */
using System.Reflection;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using CommunicationInterfaces;
using CommunicationPocos;
using DalFacade.Library.Interfaces;
using FeaturesCommunication;
using FeaturesManagement;
using GalvoTro.Communication.Grpc.Client;
using Robotic;
using Robotic.IMF;
using Tests.Communication;
using Xunit;

namespace Tests.InstrumentFeatures
{
    /// <summary>Interface fake: getters return set values (or a nested fake), events can be raised, calls are recorded.</summary>
    public class Fake : DispatchProxy
    {
        /// <summary>
        /// Property values by member name, stored by setters or directly by tests and returned by
        /// getters.
        /// </summary>
        public readonly Dictionary<string, object> Values = new();
        /// <summary>
        /// One combined delegate per event name; add and remove keep it current, so Raise reaches
        /// every subscriber still attached.
        /// </summary>
        public readonly Dictionary<string, Delegate> Events = new();
        public readonly List<(string Name, object[] Args)> Calls = new();

        public static T Of<T>() where T : class => DispatchProxy.Create<T, Fake>();
        public static Fake Of(object proxy) => (Fake)proxy;
        /// <summary>
        /// Raising an event with no subscriber does nothing; the arguments go through DynamicInvoke
        /// and must match the delegate's parameters.
        /// </summary>
        public void Raise(string name, params object[] args) => Events.GetValueOrDefault(name)?.DynamicInvoke(args);

        protected override object Invoke(MethodInfo method, object[] args)
        {
            // member is the text after the first underscore, so "get_Door" gives "Door" and
            // "add_PropertyChanged" gives "PropertyChanged"; with no underscore IndexOf returns -1
            // and member is the whole name.
            string name = method.Name, member = name[(name.IndexOf('_') + 1)..];
            // Every dictionary and list access runs under this one lock, since calls may arrive
            // from threads other than the test's.
            lock (Calls)
            {
                if (name.StartsWith("add_")) { Events[member] = Delegate.Combine(Events.GetValueOrDefault(member), (Delegate)args[0]); return null; }
                if (name.StartsWith("remove_")) { Events[member] = Delegate.Remove(Events.GetValueOrDefault(member), (Delegate)args[0]); return null; }
                if (name.StartsWith("set_")) { Values[member] = args[0]; return null; }
                // A stored value is returned first; a getter with nothing stored falls through and
                // is recorded as a call.
                if (name.StartsWith("get_") && Values.TryGetValue(member, out var value)) return value;
                Calls.Add((name, args));
                var type = method.ReturnType;
                // An interface-typed getter with no value gets a new Fake that is stored, so later
                // reads return the same instance the manager subscribed on.
                if (name.StartsWith("get_") && type.IsInterface) return Values[member] = DispatchProxy.Create(type, typeof(Fake));
                // Other returns with no stored value get the default for value types and null
                // otherwise.
                return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }
    }

    /// <summary>
    /// The ModuleInitializer attribute makes Init run once when the test module loads, before any
    /// test; on 4 cores the worker minimum becomes 32, and on 64 cores it becomes 64, with 32
    /// completion-port threads either way.
    /// </summary>
    internal static class GrpcThreads
    {
        /// <summary>035 parks a pool thread per notification subscription (server and client side); with
        /// two gRPC test classes running at once a 4-core pool starves, so the pool starts larger.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => ThreadPool.SetMinThreads(Math.Max(32, Environment.ProcessorCount), 32);
    }

    /// <summary>
    /// Client side of the features interface: each method forwards to ServerCall and casts the
    /// returned object. FeatureStatusChanged is never raised in this class, yet the last test sees
    /// it fire after a change on the server.
    /// </summary>
    public class FeaturesClient : ClientModuleBase, IFeaturesCommunication
    {
        public FeaturesClient(IClientProxy proxy) : base(proxy) { }
        public List<FeaturePoco> GetAllFeatures() => (List<FeaturePoco>)ServerCall();
        public List<FeaturePoco> GetFeatures(FeatureStatus status) => (List<FeaturePoco>)ServerCall(status);
        public FeaturePoco GetFeature(Features featureEnum) => (FeaturePoco)ServerCall(featureEnum);
        public void AcknowledgeFeatureInFault(Features feature) => ServerCall(feature);
        public event Action<FeaturePoco> FeatureStatusChanged;
    }

    public class FeaturesTests
    {
        private readonly IGlobalInstrument _instrument = Fake.Of<IGlobalInstrument>();
        private readonly IIMF _imf = Fake.Of<IIMF>();
        private readonly IDalRoboticFacade _dalRobotic = Fake.Of<IDalRoboticFacade>();
        private readonly FeaturesManager _manager;

        public FeaturesTests()
        {
            // InstrumentState is seeded before the manager exists, so any read of it returns Ready
            // instead of a recorded default.
            Fake.Of(_instrument).Values["InstrumentState"] = InstrumentState.Ready;
            // Reading Thermo2 creates and caches the nested fake, so this value sits on the same
            // object the manager will read.
            Fake.Of(_instrument.Thermo2).Values["ThermoID"] = ThermoID.TC2;
            _manager = new FeaturesManager(_instrument, _imf, Fake.Of<IDalSupervisionFacade>(), _dalRobotic);
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 s, then asserts once more, so a timeout fails on the
        /// condition's final value.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < deadline) Thread.Sleep(20);
            Assert.True(condition());
        }

        /// <summary>
        /// Each SetAreasStates argument sent to the IMF fake, in call order; the tests look at the
        /// last one.
        /// </summary>
        private List<ImfEvent> PanelStates() => Fake.Of(_imf).Calls.Where(c => c.Name == "SetAreasStates").Select(c => (ImfEvent)c.Args[0]).ToList();

        [Fact]
        public void DoorErrorWhileRunning_PutsInstrumentInFaultAtFaultLevel()
        {
            var changes = new List<FeaturePoco>();
            _manager.FeatureStatusChanged += changes.Add;

            // Raising on the cached Door fake reaches the handler the manager added to it.
            Fake.Of(_instrument.Door).Raise("ManagedExceptionOccured", new ManagedException(ErrorCodes.HardwareDoorErrorWhileOpeningDoor, "door"));

            IFeature instrument = _manager.GetFeature(Features.Instrument);
            Assert.Equal((FeatureStatus.InFault, FeatureLevel.Fault, false), (instrument.Status, instrument.Level, instrument.Acknowledgeable));
            // Exactly one status change is published, and it carries the door error.
            Assert.Equal(ErrorCodes.HardwareDoorErrorWhileOpeningDoor, Assert.Single(changes).Error);
            Assert.Equal(ImfEvent.FeatureInFault, PanelStates().Last());
        }

        [Fact]
        public void InternalTemperature_WarningThenExcessiveThenNormal()
        {
            var pressureCheck = Fake.Of(_instrument.Pressure.PressureCheck);
            IFeature warning = _manager.GetFeature(Features.InternalTemperatureWarning);
            IFeature excessive = _manager.GetFeature(Features.InternalTemperatureExcessive);

            // The argument is cast to a nullable code so DynamicInvoke receives the ErrorCodes?
            // type the handler takes.
            pressureCheck.Raise("InternalTemperatureStatusChanged", (ErrorCodes?)ErrorCodes.InternalTemperatureWarning);
            Assert.Equal((FeatureStatus.InFault, FeatureLevel.Warning), (warning.Status, warning.Level));
            Assert.False(_manager.IsInternalTemperatureExcessive());
            Assert.Equal(ImfEvent.FeatureInWarning, PanelStates().Last());

            pressureCheck.Raise("InternalTemperatureStatusChanged", (ErrorCodes?)ErrorCodes.InternalTemperatureExcessive);
            // The excessive code moves the fault from the warning feature to the excessive one, at
            // Fault level.
            Assert.Equal((FeatureStatus.Available, FeatureStatus.InFault, FeatureLevel.Fault), (warning.Status, excessive.Status, excessive.Level));
            Assert.True(_manager.IsInternalTemperatureExcessive());

            // The null is wrapped in an array, since a bare null for params would arrive as a null
            // argument array; a null status leaves nothing in fault.
            pressureCheck.Raise("InternalTemperatureStatusChanged", new object[] { null });
            Assert.Empty(_manager.GetFeatures(FeatureStatus.InFault));
        }

        [Fact]
        public void Acknowledge_ClearsLidLockFault_AndReinitialisesRobot()
        {
            bool notified = false;
            _manager.NotifyFeatureAvailable += () => notified = true;
            _manager.SetFeatureInFault(new ManagedException(ErrorCodes.TC1LidLockError, "lid lock"), Features.LidLockTC1);
            Assert.False(_manager.FeatureIsAvailable(Features.LidLockTC1));

            _manager.AcknowledgeFeatureInFault(Features.LidLockTC1);
            // Acknowledgement completes asynchronously, so its effect is polled.
            WaitFor(() => _manager.FeatureIsAvailable(Features.LidLockTC1));
            Assert.True(notified);

            var robot = Fake.Of(_instrument.Robot);
            robot.Raise("NotifyFeaturesInFault", new ManagedException(ErrorCodes.PinchNotOpened, "pinch"));
            // Acknowledging the robot leads to an Initialize call on the robot fake, not to
            // immediate availability.
            _manager.AcknowledgeFeatureInFault(Features.Robot);
            WaitFor(() => robot.Calls.Any(c => c.Name == "Initialize"));
            robot.Values["Status"] = ModuleStatus.Initialized;
            // Status is stored first, so when the manager handles PropertyChanged and reads Status
            // it gets Initialized.
            robot.Raise("PropertyChanged", robot, new System.ComponentModel.PropertyChangedEventArgs("Status"));
            Assert.True(_manager.FeatureIsAvailable(Features.Robot));
        }

        [Fact]
        public void NonAcknowledgeableFaults_RefuseAcknowledgement()
        {
            var pressure = Fake.Of(_instrument.Pressure);
            pressure.Raise("NotifyFeaturesInFault", new ManagedException(ErrorCodes.Pressure_CALIBRATION, "calibration"));
            // Both the manager's and the feature's acknowledgement are tried; for a calibration
            // fault neither calls Initialize nor makes Pressure available.
            _manager.AcknowledgeFeatureInFault(Features.Pressure);
            _manager.GetFeature(Features.Pressure).Acknowledge();
            Assert.DoesNotContain(pressure.Calls, c => c.Name == "Initialize");
            Assert.False(_manager.FeatureIsAvailable(Features.Pressure));

            // A loader axis failure blocks acknowledgement and raises the FBF007 flag; an unknown position (index 3) does not.
            var loading = Fake.Of(_instrument.Loading);
            loading.Raise("NotifyFeaturesInFault", new ManagedException(ErrorCodes.BaseErrorAxisLift | (ErrorCodes)ErrorCodesAxisIndex.UnknownPosition, "lift"));
            Assert.True(_manager.GetFeature(Features.Loading).Acknowledgeable);
            // The HomeSearch index on the same axis makes the feature non-acknowledgeable and
            // records SetFlagFBF007(true) on the robotic DAL fake.
            loading.Raise("NotifyFeaturesInFault", new ManagedException(ErrorCodes.BaseErrorAxisLift | (ErrorCodes)ErrorCodesAxisIndex.HomeSearch, "lift"));
            Assert.False(_manager.GetFeature(Features.Loading).Acknowledgeable);
            Assert.Contains(Fake.Of(_dalRobotic).Calls, c => c.Name == "SetFlagFBF007" && (bool)c.Args[0]);
        }

        [Fact]
        public void FeatureList_ReachesGrpcClient_ThroughServerFeatures()
        {
            _manager.SetFeatureInFault(new ManagedException(ErrorCodes.TC1LidLockError, "lid lock"), Features.LidLockTC1);
            using var grpc = new LocalGrpc("CommunicationInterfaces", "CommonDataEnumTypes");
            // The manager is exposed through the local server; Connect is called only after both
            // server and client are created.
            var server = new ServerFeatures(_manager, grpc.Server);
            var client = new FeaturesClient(grpc.Client);
            grpc.Connect();

            List<FeaturePoco> all = client.GetAllFeatures();
            // One poco per Features value, so the list covers every feature, not only those in
            // fault.
            Assert.Equal(Enum.GetValues<Features>().Length, all.Count);
            FeaturePoco lidLock = Assert.Single(client.GetFeatures(FeatureStatus.InFault));
            Assert.Equal((Features.LidLockTC1, ErrorCodes.TC1LidLockError, "lid lock"), (lidLock.Feature, lidLock.Error, lidLock.ErrorMessage));
            // A feature that was never faulted reports NoError.
            Assert.Equal(ErrorCodes.NoError, client.GetFeature(Features.Robot).Error);

            var received = new TaskCompletionSource<FeaturePoco>();
            // TrySetResult keeps only the first notification if more than one arrives.
            client.FeatureStatusChanged += poco => received.TrySetResult(poco);
            _manager.SetFeatureInFault(new ManagedException(ErrorCodes.Door_opened, "door"), Features.WorkingArea);
            // The change made on the server must reach the client as a notification within 10 s.
            Assert.True(received.Task.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal((Features.WorkingArea, FeatureStatus.InFault), (received.Task.Result.Feature, received.Task.Result.Status));
        }
    }
}
