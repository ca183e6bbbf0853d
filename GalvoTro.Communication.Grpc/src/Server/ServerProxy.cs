/*
 * Hosts the server side. After Initialize, CreateServer starts a GenericServer and forwards its
 * incoming messages as MessageReceived. For Network visibility it also opens a BroadcastListener
 * on the configured broadcast port. Ready is true from CreateServer until CloseServer.
 */
using System;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace GalvoTro.Communication.Grpc.Server;

public class ServerProxy : IServerProxy
{
    #region Events

    public event Action<MessageParameter> MessageReceived;

    #endregion

    #region IServerProxy's members

    public bool Ready { get; private set; }
    public ICommunicationConfig CommunicationConfig { get; private set; }
    public ICommunicationPocoManager CommunicationPocoManager { get; private set; }

    #endregion

    #region Constructors

    public ServerProxy()
    {
    }

    #endregion

    #region Fields

    private GenericServer _genericServer;
    private BroadcastListener _broadcastListener;

    #endregion

    #region IServerProxy's calls

    public void Initialize(ICommunicationConfig communicationConfig)
    {
        CommunicationConfig = communicationConfig;
        CommunicationPocoManager = new CommunicationPocoManager(CommunicationConfig);
    }

    public void CreateServer(ServerVisibility serverVisibility)
    {
        if (CommunicationConfig == null) throw new Exception("Server proxy is not initialized.");

        // SendMessageToClients dereferences this field, so it fails until CreateServer has run.
        _genericServer = new GenericServer();
        _genericServer.CreateServer(CommunicationConfig, serverVisibility);
        _genericServer.MessageReceived += GenericServerOnMessageReceived;

        if (serverVisibility == ServerVisibility.Network)
        {
            _broadcastListener = new BroadcastListener(CommunicationConfig.BroadcastPort);
        }

        Ready = true;
    }

    private void GenericServerOnMessageReceived(MessageParameter messageParameter)
    {
        MessageReceived?.Invoke(messageParameter);
    }

    public void SendMessageToClients(MessageParameter messageParameter)
    {
        TraceManager.DebugTrace("Sending message to clients:\r\n" + messageParameter);
        _genericServer.SendMessageToClients(messageParameter);
    }

    public void CloseServer()
    {
        // Null-conditional calls let CloseServer run before CreateServer or when no listener was
        // opened.
        _genericServer?.CloseServer();
        _broadcastListener?.Dispose();
        Ready = false;
    }

    #endregion
}
