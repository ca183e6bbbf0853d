/*
 * Server-side proxy contract: create or close the server and push messages to clients.
 */
using GalvoTro.Communication.Grpc.Shared;

namespace GalvoTro.Communication.Grpc.Server;

public interface IServerProxy : IProxy
{
    void CreateServer(ServerVisibility serverVisibility);
    void CloseServer();
    void SendMessageToClients(MessageParameter messageParameter);

    bool Ready { get; }
}
