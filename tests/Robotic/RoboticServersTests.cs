/*
 * Drives the robotic gRPC server classes through an in-process client and server from LocalGrpc.
 * Each test attaches a server object to grpc.Server, then calls Connect. Call sends a
 * MessageParameter naming the interface, the method and the serialised arguments, then
 * deserialises the reply by the type the reply names. The services behind the servers are mostly
 * Fake.Of objects: Values presets property answers, Calls records invocations in order, and Raise
 * fires an event. Two tests use real code instead: RoboticLibrary.Start without a licence, and
 * tile positions computed by a real Robot over a parameters file.
 */
using System.Collections.Concurrent;
using CommonDataEnumTypes;
using CommonException;
using CommunicationPocos;
using DalFacade.Library.Interfaces;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using GalvoTro.Injection.Containers.Implementation;
using Parameters;
using Parameters.Interface;
using Parameters.Manager;
using Robotic;
using Robotic.BoardCommunication;
using Robotic.Communication;
using Robotic.IMF;
using Robotic.InputOutputSensors;
using Robotic.Library;
using Robotic.License;
using Robotic.Loading;
using Robotic.Optical;
using Robotic.Robot;
using Robotic.RoboticCommand;
using Robotic.SettingsValidator;
using Tests.Communication;
using Tests.InstrumentFeatures;
using Xunit;

namespace Tests.RoboticServers
{
    public class RoboticServersTests
    {
        private static LocalGrpc Grpc() => new("CommunicationInterfaces", "CommonDataEnumTypes");

        private static object Call(LocalGrpc grpc, string interfaceName, string method, params object[] args)
        {
            var reply = grpc.Client.Call(new MessageParameter(interfaceName, method, args.Select(SerializationManager.SerializeCommunicationPoco).ToArray()));
            // A null or empty reply, as from a method with no result, comes back as null.
            return reply == null || reply.IsEmpty ? null
                : SerializationManager.DeserializeCommunicationPoco(reply.Data, grpc.Client.CommunicationPocoManager.GetCommunicationPocoType(reply.DataType));
        }

        [Fact]
        public void GlobalInstrument_AnswersStateAndMode_AndItsEventsReachTheClient()
        {
            var instrument = Fake.Of<IGlobalInstrument>();
            Fake.Of(instrument).Values["InstrumentState"] = InstrumentState.Ready;
            Fake.Of(instrument).Values["InstrumentMode"] = InstrumentMode.Service;
            _ = typeof(InstrumentPoco);
            using var grpc = Grpc();
            // Every test here builds its server before calling Connect.
            _ = new ServerGlobalInstrument(instrument, grpc.Server);
            var notifications = new BlockingCollection<MessageParameter>();
            // Subscribed before the event is raised, so the forwarded notification lands in the
            // collection.
            grpc.Client.MessageReceived += notifications.Add;
            grpc.Connect();

            Assert.Equal(InstrumentState.Ready, Call(grpc, "IGlobalInstrumentCommunication", "InstrumentState"));
            Assert.Equal(InstrumentMode.Service, Call(grpc, "IGlobalInstrumentCommunication", "InstrumentMode"));

            // The server forwards the instrument event to the client as a message carrying an
            // InstrumentPoco in its first call data.
            Fake.Of(instrument).Raise("InstrumentStateChanged", InstrumentState.Stopping);
            Assert.True(notifications.TryTake(out var message, TimeSpan.FromSeconds(10)));
            Assert.Equal(("IGlobalInstrumentCommunication", "InstrumentStateChanged"), (message.InterfaceName, message.MethodName));
            var poco = (InstrumentPoco)SerializationManager.DeserializeCommunicationPoco(message.CallData[0].Data, typeof(InstrumentPoco));
            Assert.Equal(InstrumentState.Stopping, poco.InstrumentState);
        }

        [Fact]
        public void Start_WithoutLicence_IsRefused_AndGetLicenseInfoAnswersWithNoLicence()
        {
            var instrument = Fake.Of<IGlobalInstrument>();
            using var container = new InjectionContainer();
            container.RegisterInstance(instrument);
            container.RegisterInstance(Fake.Of<IIMF>());
            container.RegisterInstance(Fake.Of<ILicenseHandle>()); // names no licence file

            // Start runs against a licence handle that names no file; it must refuse and stop
            // rather than throw out of Start.
            new RoboticLibrary().Start(container);

            var calls = Fake.Of(instrument).Calls;
            // The exact sequence is asserted, so any extra or reordered call on the instrument
            // breaks the test.
            Assert.Equal(new[] { "RetrieveInstrumentMode", "CheckParametersFileLoaded", "NotifyException", "Stop" }, calls.Select(c => c.Name));
            // The third call, NotifyException, receives the licence refusal as a ManagedException.
            Assert.IsType<ManagedException>(calls[2].Args[0]);

            _ = typeof(LicensePoco);
            using var grpc = Grpc();
            _ = new ServerGlobalInstrument(instrument, grpc.Server);
            grpc.Connect();
            // With no licence the reply is still a LicensePoco, with its serial number and
            // channels null.
            var licence = (LicensePoco)Call(grpc, "IGlobalInstrumentCommunication", "GetLicenseInfo");
            Assert.Null(licence.SerialNumber);
            Assert.Null(licence.Channels);
        }

        [Fact]
        public void ManufacturingCheck_CarriesItsSettingsModeToTheValidator()
        {
            var validator = Fake.Of<IManufacturingSettingsValidator>();
            using var grpc = Grpc();
            _ = new ServerManufacturing(grpc.Server, validator);
            grpc.Connect();

            var thermos = new ThermoListPoco { thermoList = new() { ThermoID.TC2 } };
            // Both arguments, the thermocycler list and the settings mode, must reach the
            // validator unchanged.
            Call(grpc, "IManufacturingCommunication", "CheckThermocyclerPressurization", thermos, SettingsMode.Instrument);
            var call = Assert.Single(Fake.Of(validator).Calls, c => c.Name == "CheckThermocyclerPressurization");
            Assert.Equal((ThermoID.TC2, SettingsMode.Instrument), (Assert.Single(((ThermoListPoco)call.Args[0]).thermoList), call.Args[1]));
        }

        [Fact]
        public void AxisDriverCall_ReachesTheAxisModule_AndAnUnknownAxisIsRefused()
        {
            var axis = Fake.Of<IAxisDriver>();
            Fake.Of(axis).Values["AxisPositionOK"] = true;
            var leds = Fake.Of<ILedsBlock>();
            // The LEDs block hands out this axis, so calls naming OpticalAxisLeds are routed to
            // it.
            Fake.Of(leds).Values["LedsAxisDriver"] = axis;
            using var grpc = Grpc();
            _ = new ServerAxisDriver(Fake.Of<IRobot>(), leds, Fake.Of<ILoading>(), grpc.Server);
            grpc.Connect();

            Assert.Equal(true, Call(grpc, "IAxisDriverCommunication", "IsPositionOK", RoboticAxisID.OpticalAxisLeds));
            Call(grpc, "IAxisDriverCommunication", "FreeWheel", RoboticAxisID.OpticalAxisLeds);
            // The client passes only the axis ID; the server calls FreeWheel on the axis with
            // CallingMode.Blocking.
            Assert.Contains(Fake.Of(axis).Calls, c => c.Name == "FreeWheel" && Equals(c.Args[0], CallingMode.Blocking));

            // 99 is outside the axis IDs the server knows; the server's error comes back to the
            // client as an exception carrying "Unknown axis ID", and ThrowsAny leaves its type
            // open.
            var error = Assert.ThrowsAny<Exception>(() => Call(grpc, "IAxisDriverCommunication", "GetPositionMm", (RoboticAxisID)99));
            Assert.Contains("Unknown axis ID", error.Message);
        }

        [Fact]
        public void TileReferenceSetThroughTheRobotServer_KeepsItsValueAndPlacesTheOtherTiles()
        {
            var dir = Directory.CreateTempSubdirectory("tiles");
            try
            {
                // Z is marked adjusted, every XY position not adjusted, and all 48 tile locations
                // (A to H, rows 1 and 2, columns 1 to 3) start at 0.000;0.000;1.000.
                var parameters = new List<IParameter> { new Parameter { Name = "Robotic.TileLocationAdjustement.ZAdjusted", Value = true } };
                parameters.AddRange(Enum.GetValues<Tile_XYPosition>().Select(p => new Parameter { Name = $"Robotic.TileLocationAdjustement.{p}Adjusted", Value = false }));
                parameters.AddRange(from letter in "ABCDEFGH" from row in new[] { 1, 2 } from col in new[] { 1, 2, 3 }
                                    select new Parameter { Name = $"Robotic.Locations.RubyTile_{letter}{row}_{col}", Value = "0.000;0.000;1.000" });
                var manager = new ParametersManager();
                var file = new FileInfo(Path.Combine(dir.FullName, "Parameters.json"));
                File.WriteAllBytes(file.FullName, manager.GetSerializedParameters(parameters));
                manager.Load(file);
                var robot = new Robot(Fake.Of<IAxisDriverFactory>(), Fake.Of<IPinch>(), Fake.Of<IDalRoboticFacade>(), manager, Fake.Of<IRoboticCmdManager>(), Fake.Of<IInputOutputSensors>());
                using var grpc = Grpc();
                _ = new ServerRobot(robot, Fake.Of<IRoboticCmdManager>(), grpc.Server);
                grpc.Connect();

                // X1 = 10 and then Y1 = 20 are sent as two calls; the positions are checked only
                // after both.
                Call(grpc, "IRobotCommunication", "ComputeAndSaveChipTilesXYPositions", Tile_XYPosition.X1, 10f);
                Call(grpc, "IRobotCommunication", "ComputeAndSaveChipTilesXYPositions", Tile_XYPosition.Y1, 20f);

                // A1_1 takes X 10 and Y 20 and keeps its Z of 1.000; A1_3 lies 5.458 further along
                // X with the same Y and Z.
                Assert.Equal("10.000;20.000;1.000", manager.GetParameter("Robotic.Locations.RubyTile_A1_1").GetValue().GetString());
                Assert.Equal("15.458;20.000;1.000", manager.GetParameter("Robotic.Locations.RubyTile_A1_3").GetValue().GetString());
            }
            finally
            {
                // Deletes the parameters file and directory even when an assertion fails.
                dir.Delete(true);
            }
        }
    }
}
