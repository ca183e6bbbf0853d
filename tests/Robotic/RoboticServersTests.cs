using System.Collections.Concurrent;
using System.Reflection;
using CommonDataEnumTypes;
using CommonException;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using GalvoTro.Injection.Containers.Implementation;
using Robotic;
using Robotic.BoardCommunication;
using Robotic.Communication;
using Robotic.IMF;
using Robotic.Library;
using Robotic.License;
using Robotic.Loading;
using Robotic.Optical;
using Robotic.Robot;
using Tests.Communication;
using Xunit;

namespace Tests.RoboticServers
{
    /// <summary>Test stand-in of any module interface: records calls, answers set values, keeps event handlers.</summary>
    public class StandIn : DispatchProxy
    {
        public readonly Dictionary<string, object> Values = new();
        public readonly List<(string Name, object[] Args)> Calls = new();

        public static T Create<T>(Action<StandIn> setup = null)
        {
            var proxy = DispatchProxy.Create<T, StandIn>();
            setup?.Invoke(Of(proxy));
            return proxy;
        }

        public static StandIn Of(object proxy) => (StandIn)proxy;

        public void Raise(string eventName, params object[] args) => ((Delegate)Values[eventName]).DynamicInvoke(args);

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var name = method.Name;
            lock (Calls) Calls.Add((name, args));
            if (name.StartsWith("add_"))
                Values[name[4..]] = Delegate.Combine(Values.GetValueOrDefault(name[4..]) as Delegate, (Delegate)args[0]);
            else if (name.StartsWith("set_"))
                Values[name[4..]] = args[0];
            else if (!name.StartsWith("remove_") && Values.TryGetValue(name.StartsWith("get_") ? name[4..] : name, out var value))
                return value;
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }

    public class RoboticServersTests
    {
        private static LocalGrpc Grpc() => new("CommunicationInterfaces", "CommonDataEnumTypes");

        private static object Call(LocalGrpc grpc, string interfaceName, string method, params object[] args)
        {
            var reply = grpc.Client.Call(new MessageParameter(interfaceName, method, args.Select(SerializationManager.SerializeCommunicationPoco).ToArray()));
            return reply == null || reply.IsEmpty ? null
                : SerializationManager.DeserializeCommunicationPoco(reply.Data, grpc.Client.CommunicationPocoManager.GetCommunicationPocoType(reply.DataType));
        }

        [Fact]
        public void GlobalInstrument_AnswersStateAndMode_AndItsEventsReachTheClient()
        {
            var instrument = StandIn.Create<IGlobalInstrument>(s =>
            {
                s.Values["InstrumentState"] = InstrumentState.Ready;
                s.Values["InstrumentMode"] = InstrumentMode.Service;
            });
            _ = typeof(InstrumentPoco);
            using var grpc = Grpc();
            _ = new ServerGlobalInstrument(instrument, grpc.Server);
            var notifications = new BlockingCollection<MessageParameter>();
            grpc.Client.MessageReceived += notifications.Add;
            grpc.Connect();

            Assert.Equal(InstrumentState.Ready, Call(grpc, "IGlobalInstrumentCommunication", "InstrumentState"));
            Assert.Equal(InstrumentMode.Service, Call(grpc, "IGlobalInstrumentCommunication", "InstrumentMode"));

            StandIn.Of(instrument).Raise("InstrumentStateChanged", InstrumentState.Stopping);
            Assert.True(notifications.TryTake(out var message, TimeSpan.FromSeconds(10)));
            Assert.Equal(("IGlobalInstrumentCommunication", "InstrumentStateChanged"), (message.InterfaceName, message.MethodName));
            var poco = (InstrumentPoco)SerializationManager.DeserializeCommunicationPoco(message.CallData[0].Data, typeof(InstrumentPoco));
            Assert.Equal(InstrumentState.Stopping, poco.InstrumentState);
        }

        [Fact]
        public void Start_WithoutLicence_IsRefused_AndGetLicenseInfoAnswersWithNoLicence()
        {
            var instrument = StandIn.Create<IGlobalInstrument>();
            using var container = new InjectionContainer();
            container.RegisterInstance(instrument);
            container.RegisterInstance(StandIn.Create<IIMF>());
            container.RegisterInstance(StandIn.Create<ILicenseHandle>(s => s.Values["LicenseFilePath"] = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lic")));

            new RoboticLibrary().Start(container);

            var calls = StandIn.Of(instrument).Calls;
            Assert.Equal(new[] { "RetrieveInstrumentMode", "CheckParametersFileLoaded", "NotifyException", "Stop" }, calls.Select(c => c.Name));
            Assert.IsType<ManagedException>(calls[2].Args[0]);

            _ = typeof(LicensePoco);
            using var grpc = Grpc();
            _ = new ServerGlobalInstrument(instrument, grpc.Server);
            grpc.Connect();
            var licence = (LicensePoco)Call(grpc, "IGlobalInstrumentCommunication", "GetLicenseInfo");
            Assert.Null(licence.SerialNumber);
            Assert.Null(licence.Channels);
        }

        [Fact]
        public void AxisDriverCall_ReachesTheAxisModule_AndAnUnknownAxisIsRefused()
        {
            var axis = StandIn.Create<IAxisDriver>(s => s.Values["GetPositionMm"] = 12.5f);
            var leds = StandIn.Create<ILedsBlock>(s => s.Values["LedsAxisDriver"] = axis);
            using var grpc = Grpc();
            _ = new ServerAxisDriver(StandIn.Create<IRobot>(), leds, StandIn.Create<ILoading>(), grpc.Server);
            grpc.Connect();

            Assert.Equal(12.5f, Call(grpc, "IAxisDriverCommunication", "GetPositionMm", RoboticAxisID.OpticalAxisLeds));
            Call(grpc, "IAxisDriverCommunication", "FreeWheel", RoboticAxisID.OpticalAxisLeds);
            Assert.Contains(StandIn.Of(axis).Calls, c => c.Name == "FreeWheel" && Equals(c.Args[0], CallingMode.Blocking));

            var error = Assert.ThrowsAny<Exception>(() => Call(grpc, "IAxisDriverCommunication", "GetPositionMm", (RoboticAxisID)99));
            Assert.Contains("Unknown axis ID", error.Message);
        }
    }
}
