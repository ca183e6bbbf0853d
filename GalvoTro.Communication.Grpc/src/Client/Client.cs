/*
 * Keeps one gRPC channel to a server alive and reports its state. Create opens the channel, runs a
 * test call at once and then starts a one-second timer that repeats it. When a test call succeeds
 * and no notification task is running, a background task subscribes to the server stream. The
 * state turns Connected only when the server sends its ConnectionOk notification, and other
 * notifications are raised as NotificationReceived. Create, Call, Close and each timer tick take
 * the same lock, so server calls and connection tests run one at a time.
 */
using Grpc.Core;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Generic;

namespace GalvoTro.Communication.Grpc.Client;

public class Client
{
    private readonly ICommunicationConfig _comConfig;
    private readonly ClientInfo _clientInfo;
    /// <summary>
    /// Fires every second because AutoReset is set. Enabled also serves as the started flag that
    /// Create and each tick check.
    /// </summary>
    private readonly System.Timers.Timer _testConnectionTimer;
    private readonly object _lock;
    private readonly CancellationTokenSource _cts;
    private Channel _channel;
    private GenericService.GenericServiceClient _client;
    private Task _notificationTask;
    /// <summary>
    /// Null until the first update, so the first UpdateConnectionState call always raises the
    /// event.
    /// </summary>
    private ConnectionState? _connectionState;

    public Client(ICommunicationConfig config, string clientName)
    {
        _lock = new object();
        _cts = new CancellationTokenSource();
        _comConfig = config;
        _clientInfo = new ClientInfo{ClientName = clientName};
        _testConnectionTimer = new System.Timers.Timer(1000)
        {
            AutoReset = true,
        };
        _testConnectionTimer.Elapsed += TestConnectionTimerOnElapsed;
    }

    /// <summary>
    /// Throws if the timer is running. Otherwise it builds a new channel and stub, tests once
    /// synchronously, then starts the periodic tests.
    /// </summary>
    public void Create(string serverIp)
    {
        lock (_lock)
        {
            if (_testConnectionTimer.Enabled)
            {
                throw new Exception("Client " + _clientInfo.ClientName + " is already connected or trying to connect.");
            }

            // 8388608 bytes is 8 × 1024 × 1024, used as both the send limit and the receive limit.
            const int MAX_MESSAGE_SIZE = 8388608;
            var options = new List<ChannelOption>
            {
                new ChannelOption("grpc.max_send_message_length", MAX_MESSAGE_SIZE),
                new ChannelOption("grpc.max_receive_message_length", MAX_MESSAGE_SIZE),
                new ChannelOption("grpc.grpc_arg_max_connection_idle_ms", 10_000),
            };

            Trace.TraceInformation($"Creating client connection @ {serverIp}:{_comConfig.Port}");
            _channel = new Channel($"{serverIp}:{_comConfig.Port}", ChannelCredentials.Insecure, options);
            _client = new GenericService.GenericServiceClient(_channel);

            // Runs before the timer starts, so the first result does not wait a full second; an
            // unreachable server yields Connecting here, not an RpcException.
            TestConnectionState();

            _testConnectionTimer.Start();
        }
    }

    /// <summary>
    /// Reads the server stream until it ends or throws. It runs only on the task started by
    /// TestConnectionState, so handlers are invoked on that thread, outside the lock.
    /// </summary>
    private async Task Subscribe(CancellationToken cancellationToken)
    {
        Trace.TraceInformation("Subscribing client: " + _clientInfo.ClientName);
        using var stream = _client.Subscribe(new ClientInfo { ClientName = _clientInfo.ClientName });
        while (await stream.ResponseStream.MoveNext(cancellationToken))
        {
            // Only a ConnectionOk from GenericServerImpl while not yet Connected changes state. A
            // repeat while Connected falls through and is forwarded as an ordinary notification.
            if (_connectionState != ConnectionState.Connected
                && stream.ResponseStream.Current.InterfaceName == "GenericServerImpl"
                && stream.ResponseStream.Current.EventName == "ConnectionOk")
            {
                UpdateConnectionState(ConnectionState.Connected);
            }
            else
            {
                NotificationReceived?.Invoke(stream.ResponseStream.Current);
            }
        }
        Trace.TraceInformation("Client " + _clientInfo.ClientName + " has been unsubscribed.");
    }

    public void Close()
    {
        lock (_lock)
        {
            Trace.TraceInformation("Closing connection for client: " + _clientInfo.ClientName);
            _testConnectionTimer.Stop();

            // Unsubscribe
            if (_connectionState == ConnectionState.Connected)
                _client.Unsubscribe(new ClientInfo { ClientName = _clientInfo.ClientName });

            // Set before the channel shuts down, because the ending Subscribe task checks for
            // Disconnected and would otherwise switch back to Connecting.
            UpdateConnectionState(ConnectionState.Disconnected);

            // Null when Create never ran; the state has still been reported as Disconnected.
            if (_channel == null) return;
            // Waits up to ten seconds for shutdown; on timeout the exception escapes with the
            // timer already stopped.
            if (!_channel.ShutdownAsync().Wait(TimeSpan.FromSeconds(10)))
            {
                throw new TimeoutException("Timeout occurred while closing connection.");
            }

            Trace.TraceInformation("Connection successfully closed for client: " + _clientInfo.ClientName);
        }
    }

    public event Action<Notification> NotificationReceived;
    public event Action<ConnectionState> ConnectionSateChanged;

    public MessageData Call(MessageParameter messageParameter)
    {
        lock (_lock)
        {
            // A running notification task is taken as a live connection, even before ConnectionOk
            // has arrived.
            if (_notificationTask?.Status != TaskStatus.Running)
            {
                Trace.TraceError("Communication error: The client is not connected");
                throw new Exception("Communication error: The client is not connected");
            }
            
            return CallServer(messageParameter);
        }
    }

    /// <summary>
    /// Liveness probe: only RpcException counts as unreachable, and other exceptions, such as an
    /// $ERROR$ reply, propagate.
    /// </summary>
    private bool TryCall()
    {
        try
        {
            CallServer(new MessageParameter("GenericServer", "TestConnection"));
            return true;
        }
        catch (RpcException)
        {
            return false;
        }
    }

    private MessageData CallServer(MessageParameter messageParameter)
    {
        TraceManager.DebugTrace($"Client {_clientInfo.ClientName} is calling server with message: {messageParameter}");

        var callMessage = new CallMessage
        {
            InterfaceName = messageParameter.InterfaceName,
            MethodName = messageParameter.MethodName,
        };

        // Arguments travel as two parallel lists, so index i of DataType matches index i of Data.
        if (messageParameter.CallData != null)
        {
            foreach (var messageData in messageParameter.CallData)
            {
                callMessage.DataType.Add(messageData.DataType);
                callMessage.Data.Add(messageData.Data);
            }
        }

        var callReply = _client.Call(callMessage);

        // A null DataType means no result. $ERROR$ is the marker ServerModuleBase writes on
        // failure; here it becomes an exception carrying the server's text.
        switch (callReply.DataType)
        {
            case null:
                return null;
            case "$ERROR$":
                throw new Exception(callReply.Data);
        }

        return new MessageData(callReply.DataType, callReply.Data);
    }

    private void TestConnectionTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        lock (_lock)
        {
            // Close may stop the timer while a tick waits for the lock, and rechecking Enabled
            // inside the lock keeps that tick from testing after close.
            if (_testConnectionTimer.Enabled)
                TestConnectionState();
        }
    }

    private void TestConnectionState()
    {
        if (TryCall())
        {
            // Reachable and already subscribed, so there is nothing to start.
            if (_notificationTask?.Status == TaskStatus.Running)
            {
                return;
            }

            Trace.TraceInformation("Client " + _clientInfo.ClientName + " is connected.");

            // When the stream ends normally, state returns to Connecting unless Close set
            // Disconnected. On any error it returns to Connecting, and the next successful tick
            // subscribes again.
            _notificationTask = Task.Run(() =>
            {
                try
                {
                    Subscribe(_cts.Token).Wait();
                    if (_connectionState != ConnectionState.Disconnected)
                        UpdateConnectionState(ConnectionState.Connecting);
                }
                catch (Exception ex)
                {
                    UpdateConnectionState(ConnectionState.Connecting);
                    Trace.TraceError(ex.ToString());
                }
            });
        }
        else
        {
            Trace.TraceInformation("Client " + _clientInfo.ClientName + " is connecting...");
            UpdateConnectionState(ConnectionState.Connecting);
        }
    }

    /// <summary>
    /// Raises ConnectionSateChanged only on an actual change; for example, Connecting followed by
    /// Connecting raises once.
    /// </summary>
    private void UpdateConnectionState(ConnectionState connectionState)
    {
        if (_connectionState != null && _connectionState == connectionState)
            return;

        _connectionState = connectionState;
        ConnectionSateChanged?.Invoke(connectionState);
    }
}
