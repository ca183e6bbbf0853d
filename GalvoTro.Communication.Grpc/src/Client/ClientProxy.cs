/*
 * Adapts a Client to the IClientProxy contract. Initialize must run first to set the config and
 * type manager; then Connect creates a fresh Client, wires its events and starts it. Client state
 * changes are mirrored into ConnectionState and turned into the connected or lost callbacks, and
 * each stream notification is repackaged as a MessageParameter for MessageReceived. Disconnect
 * closes the Client before removing its handlers, so the final Disconnected change still reaches
 * this proxy and a later Connect is accepted.
 */
using GalvoTro.Communication.Grpc.Server;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;
using System;
using System.Diagnostics;
using Generic;

namespace GalvoTro.Communication.Grpc.Client;

public class ClientProxy : IClientProxy
{

    #region Events

    public event Action<MessageParameter> MessageReceived;
    public event Action<ConnectionState> ConnectionStateChanged;

    #endregion

    #region IClientProxy's members

    /// <summary>
    /// Set to Disconnected by Initialize, and Connect refuses any other value.
    /// </summary>
    public ConnectionState ConnectionState { get; private set; }
    public ICommunicationConfig CommunicationConfig { get; private set; }
    public ICommunicationPocoManager CommunicationPocoManager { get; private set; }

    #endregion

    #region Constructor

    public ClientProxy()
    {
    }

    #endregion

    #region Fields

    private Client _client;

    private string _clientName;

    private Action _onConnectedCallback;
    private Action _onConnectionLostCallback;

    #endregion

    #region IClientProxy's calls

    public void Initialize(ICommunicationConfig communicationConfig)
    {
        CommunicationConfig = communicationConfig;
        CommunicationPocoManager = new CommunicationPocoManager(CommunicationConfig);
        ConnectionState = ConnectionState.Disconnected;
    }

    /// <summary>
    /// Reads the address saved by the last Connect that was given an explicit IP for this client
    /// name.
    /// </summary>
    public string GetLastServerIp(string clientName)
    {
        var configFileManager = new ConfigFileManager(clientName);
        return configFileManager.GetLastIp();
    }

    public void Connect(string clientName, string serverIp = null)
    {
        if (CommunicationConfig == null)
        {
            Trace.TraceError("Client proxy is not initialized.");
            throw new Exception("Client proxy is not initialized.");
        }

        if (ConnectionState != ConnectionState.Disconnected)
        {
            Trace.TraceError("Client is already connected.");
            throw new Exception("Client is already connected.");
        }

        // A missing IP means localhost and is not saved, so GetLastServerIp keeps returning the
        // earlier address.
        if (string.IsNullOrEmpty(serverIp))
        {
            serverIp = "localhost";
        }
        else
        {
            var configFileManager = new ConfigFileManager(clientName);
            configFileManager.SetLastIp(serverIp);
        }

        _clientName = clientName;
        // A new Client is made on each Connect, and the previous one is no longer referenced here.
        _client = new Client(CommunicationConfig, _clientName);
        _client.ConnectionSateChanged += ClientOnConnectionSateChanged;
        _client.NotificationReceived += ClientOnNotificationReceived;
        // Create tests the connection synchronously, so state events can fire before Connect
        // returns.
        _client.Create(serverIp);
    }

    public void Disconnect()
    {
        if (_client == null) throw GetClientNotConnectedException();

        _client.Close();
        _client.ConnectionSateChanged -= ClientOnConnectionSateChanged;
        _client.NotificationReceived -= ClientOnNotificationReceived;
    }

    public MessageData Call(MessageParameter messageParameter)
    {
        if (_client == null) throw GetClientNotConnectedException();
        return _client.Call(messageParameter);
    }

    public void RegisterCallbacksOnConnectionChanged(Action onConnected, Action onConnectionLost)
    {
        _onConnectedCallback = onConnected;
        _onConnectionLostCallback = onConnectionLost;
    }
    #endregion

    private void ClientOnConnectionSateChanged(ConnectionState connectionState)
    {
        // Switches on the previous state. Entering Connected from Disconnected or Connecting fires
        // onConnected, and leaving Connected fires onConnectionLost; for example, Connected to
        // Connecting calls onConnectionLost once. The property is updated only afterwards.
        switch (ConnectionState)
        {
            case ConnectionState.Disconnected:
                if (connectionState == ConnectionState.Connected) _onConnectedCallback?.Invoke();
                break;
            case ConnectionState.Connecting:
                if (connectionState == ConnectionState.Connected) _onConnectedCallback?.Invoke();
                break;
            case ConnectionState.Connected:
                if (connectionState != ConnectionState.Connected) _onConnectionLostCallback?.Invoke();
                break;
        }

        ConnectionState = connectionState;

        ConnectionStateChanged?.Invoke(connectionState);
    }

    private void ClientOnNotificationReceived(Notification notification)
    {
        TraceManager.DebugTrace($"Notification {notification.InterfaceName}.{notification.EventName} has been received from server: {notification.ServerName}");

        // An empty DataType means the event has no payload, so null data is passed on.
        MessageData data = string.IsNullOrEmpty(notification.DataType)
            ? null
            : new MessageData(notification.DataType, notification.Data);

        MessageReceived?.Invoke(new MessageParameter(notification.InterfaceName, notification.EventName, data));
    }

    /// <summary>
    /// Returns rather than throws, so callers write throw and the compiler sees the method exit.
    /// </summary>
    private Exception GetClientNotConnectedException()
    {
        Trace.TraceError("Communication error: The client is not connected");
        return new Exception("Communication error: The client is not connected");
    }
}
