/*
 * Client-side proxy contract: connect by name and optional IP, call the server, and observe the
 * connection state.
 */
using GalvoTro.Communication.Grpc.Server;
using GalvoTro.Communication.Grpc.Shared;
using System;

namespace GalvoTro.Communication.Grpc.Client;

public interface IClientProxy : IProxy
{
    string GetLastServerIp(string clientName);
    void Connect(string clientName, string serverIp = null);
    void Disconnect();
    MessageData Call(MessageParameter messageParameter);
    void RegisterCallbacksOnConnectionChanged(Action onConnected, Action onConnectionLost);
    ConnectionState ConnectionState { get; }

    event Action<ConnectionState> ConnectionStateChanged;
}
