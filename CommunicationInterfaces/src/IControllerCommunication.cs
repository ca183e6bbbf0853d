namespace CommunicationInterfaces
{
    using GalvoTro.Communication.Grpc.Shared;

    /// <summary>
    /// Contract of the controller's own gRPC module. No member is called through it yet; it gives
    /// the controller module its interface name on the gRPC server.
    /// </summary>
    public interface IControllerCommunication : ICommunicationModule
    {
    }
}
