/*
 * Lifecycle states; Close ends in Disconnected, and failed tests give Connecting.
 */
namespace GalvoTro.Communication.Grpc.Shared;

public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected
}
