/*
 * Exposes the controller communication interface as a server module built on the injected proxy.
 */
using GalvoTro.Communication.Grpc.Server;

namespace Controller.Communication;

class ServerQX700InstrumentController : ServerModuleBase, CommunicationInterfaces.IControllerCommunication
{
    public ServerQX700InstrumentController(IServerProxy serverProxy)
        : base(serverProxy)
    {
    }
}
