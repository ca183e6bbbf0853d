/*
 * Hooks supervision into the host library lifecycle: Register stores the container and registers
 * supervision services, LoadSpecific initializes them and loads data through the resolved loader,
 * and Start only traces.
 */
using System.Diagnostics;
using CommonData;
using DalFacade.Library.Interfaces;
using ILibraries.BaseClass;
using ILibraries.Parameters;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Containers;
using Supervision.Management;

namespace Supervision.Library;

public class SupervisionLibrary : LibraryWithParameters<DatabaseParameter>
{
    private IInjectionContainer? _container;
    private readonly SupervisionManagementBoot _bootSupervision = new();

    public override void Register(IInjectionContainer container)
    {
        _container = container;
        _bootSupervision.Register(container);
    }

    protected override void LoadSpecific(DatabaseParameter databaseParameter)
    {
        // Relies on Register having already stored the container; unlike the next line, this call
        // is not skipped when the container is null.
        _bootSupervision.Initialize(_container!);
        _container?.Resolve<IDalSupervisionLoader>().Load(databaseParameter);
    }

    public override void Start(IInjectionContainer container)
    {
        Trace.TraceInformation("SupervisionLibrary.Start");
    }

    public override CommonDataEnumTypes.LibraryName Name => CommonDataEnumTypes.LibraryName.Supervision;
}
