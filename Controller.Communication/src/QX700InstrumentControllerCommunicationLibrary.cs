/*
 * Registers a controller communication service and a server proxy in the injection container, then
 * drives the proxy through a fixed order: Load resolves and initializes it, Start creates a
 * localhost server and resolves the communication service, and Dispose closes the server. The
 * proxy field is the only state shared across these calls.
 */
using GalvoTro.Communication.Grpc.Server;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Injection.Containers;

using System;
using System.Diagnostics;

namespace Controller.Communication;

public class QX700InstrumentControllerCommunicationLibrary : ILibraries.ILibrary, IDisposable
{
    /// <summary>
    /// Null until Load runs, so Start or Dispose called first skip their server calls.
    /// </summary>
    private IServerProxy? _communicationServer;

    public void Register(IInjectionContainer container)
    {
        container.Register<CommunicationInterfaces.IControllerCommunication, ServerQX700InstrumentController>();
        container.Register<IServerProxy, ServerProxy>();
    }

    public void Load(IInjectionContainer container)
    {
        Trace.TraceInformation("QX700InstrumentControllerCommunicationLibrary Load");
        _communicationServer = container.Resolve<IServerProxy>();

        var config = new CommunicationConfig(30052, 30053, "CommunicationInterfaces", "CommonDataEnumTypes");
        _communicationServer.Initialize(config);
    }

    public void Load<T>(IInjectionContainer container, T parameter) where T : class, ILibraries.ILibraryWithParameters
    {
    }

    public void Start(IInjectionContainer container)
    {
        Trace.TraceInformation("QX700InstrumentControllerCommunicationLibrary Start");
        _communicationServer?.CreateServer(ServerVisibility.LocalHost);
        // The resolved instance is not kept; the call only makes the container build it.
        container.Resolve<CommunicationInterfaces.IControllerCommunication>();
    }

    public void Dispose()
    {
        _communicationServer?.CloseServer();
    }

    public CommonDataEnumTypes.LibraryName Name => CommonDataEnumTypes.LibraryName.Communication;
}
