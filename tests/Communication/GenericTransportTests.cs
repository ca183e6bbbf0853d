/*
 * Runs the GalvoTro gRPC transport on loopback inside the test process. A server module and a
 * client module implement one contract interface: calls on the client are forwarded to the server,
 * and events raised on the server come back to the client's handlers. The contract's namespace is
 * handed to the transport configuration by name. The tests check a doubled value, a server
 * exception message seen at the client, and event delivery with a value and with null.
 */
using System.Net;
using System.Net.Sockets;
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Communication.Grpc.Server;
using GalvoTro.Communication.Grpc.Shared;
using Tests.Communication.Contracts;
using Xunit;

namespace Tests.Communication.Contracts
{
    /// <summary>
    /// Kept in its own namespace, which LocalGrpc receives by name.
    /// </summary>
    public interface IEchoCommunication
    {
        int Double(int value);
        event Action<string> Ticked;
    }
}

namespace Tests.Communication
{
    public class EchoServer : ServerModuleBase, IEchoCommunication
    {
        public EchoServer(IServerProxy proxy) : base(proxy) { }
        /// <summary>
        /// Negative values throw, so the test can see a server-side failure reach the client.
        /// </summary>
        public int Double(int value) => value < 0 ? throw new InvalidOperationException("refused") : value * 2;
        public event Action<string> Ticked;
        public void Tick(string value) => Ticked?.Invoke(value);
    }

    public class EchoClient : ClientModuleBase, IEchoCommunication
    {
        public EchoClient(IClientProxy proxy) : base(proxy) { }
        /// <summary>
        /// Sends the argument through ServerCall and casts the returned object to int.
        /// </summary>
        public int Double(int value) => (int)ServerCall(value);
        /// <summary>
        /// Nothing here raises it; the tests expect what the server raises to be delivered to its
        /// subscribers.
        /// </summary>
        public event Action<string> Ticked;
    }

    /// <summary>Starts a generic server on localhost and connects a client to it.</summary>
    public sealed class LocalGrpc : IDisposable
    {
        public ServerProxy Server { get; } = new();
        public ClientProxy Client { get; } = new();

        public LocalGrpc(string contractsNamespace, string enumNamespace = null)
        {
            // Port 0 lets the system pick a free loopback port; the listener is stopped so the
            // server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var config = new CommunicationConfig(port, 0, contractsNamespace, enumNamespace);
            // Server and client share one configuration, so the client targets the server's port.
            Server.Initialize(config);
            Server.CreateServer(ServerVisibility.LocalHost);
            Client.Initialize(config);
        }

        public void Connect()
        {
            // Polls every 50 ms for up to 20 seconds, then asserts Connected, so a failed
            // connection fails the test.
            Client.Connect("tests");
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (Client.ConnectionState != ConnectionState.Connected && DateTime.UtcNow < deadline) Thread.Sleep(50);
            Assert.Equal(ConnectionState.Connected, Client.ConnectionState);
        }

        public void Dispose()
        {
            Client.Disconnect();
            Server.CloseServer();
        }
    }

    public class GenericTransportTests
    {
        [Fact]
        public void Call_ReachesServerModule_AndEventsReachSubscribedClient()
        {
            using var grpc = new LocalGrpc("Tests.Communication.Contracts");
            var server = new EchoServer(grpc.Server);
            var client = new EchoClient(grpc.Client);
            grpc.Connect();

            Assert.Equal(42, client.Double(21));
            // ThrowsAny accepts any exception type; only the message must carry the server's text.
            var error = Assert.ThrowsAny<Exception>(() => client.Double(-1));
            Assert.Contains("refused", error.Message);

            var received = new TaskCompletionSource<string>();
            // TrySetResult ignores any delivery after the first instead of throwing.
            client.Ticked += value => received.TrySetResult(value);
            server.Tick("42");
            Assert.True(received.Task.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal("42", received.Task.Result);
        }

        [Fact]
        public void EventRaisedWithNullReachesSubscribedClient()
        {
            using var grpc = new LocalGrpc("Tests.Communication.Contracts");
            var server = new EchoServer(grpc.Server);
            var client = new EchoClient(grpc.Client);
            grpc.Connect();

            var received = new TaskCompletionSource<string>();
            client.Ticked += value => received.TrySetResult(value);
            server.Tick(null);
            Assert.True(received.Task.Wait(TimeSpan.FromSeconds(10)));
            Assert.Null(received.Task.Result);
        }
    }
}
