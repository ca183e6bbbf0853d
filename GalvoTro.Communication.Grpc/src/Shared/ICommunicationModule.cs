namespace GalvoTro.Communication.Grpc.Shared;

/// <summary>
/// Common base of the module contracts served over gRPC. It adds no member and lies outside the
/// contracts namespace on purpose: a module's interface name is the single interface it implements
/// from CommunicationConfig.ComInterfaceNamespace, so this base must not count.
/// </summary>
public interface ICommunicationModule
{
}
