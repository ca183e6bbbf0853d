/*
 * Contract for watching a port for servers, reporting each one through OnServerDetected.
 */
using System;
using GalvoTro.Communication.Grpc.Shared;

namespace GalvoTro.Communication.Grpc.Client;

public interface IBroadcaster: IDisposable
{
    void StartDetection(int port);
    void StopDetection();
    event Action<ServerInfo> OnServerDetected;
}
