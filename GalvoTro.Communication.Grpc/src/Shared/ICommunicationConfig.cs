/*
 * Port forms the client's channel address; BroadcastPort feeds the server's listener.
 */
namespace GalvoTro.Communication.Grpc.Shared;

public interface ICommunicationConfig
{
    int Port { get; }
    int BroadcastPort { get; }
    string ComInterfaceNamespace { get; }
    string EnumTypesNamespace { get; }
}
