/*
 * Registers the simulation services with the injection container and, at initialization, resolves
 * the accessor once.
 */
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;
using Simulation.Base.Interfaces;
using Simulation.Base.Mapping;
using Simulation.Base.SimulationSharedObjects;

namespace Simulation.Base;

public class SimulationBaseBoot : BootStrapperCore
{
    public override void Register(IInjectionContainerRegister container)
    {
        container.Register<ISimulationFile, SimulationFile>();
        container.Register<ISimulationInvoker, SimulationInvoker>();
        // The accessor is one shared instance, registered with
        // SimulationInitializer.InitializeSimulation as its initializer, which loads
        // simulation.json into it.
        container.RegisterWithInitializer<ISimulationAccessor, SimulationAccessor>(LifeTime.SingleInstance, SimulationInitializer.InitializeSimulation);
        container.Register<ISimulationResetEvent, SimulationResetEvent>();
        container.Register<ISimulationLoaderUserActions, SimulationLoaderUserActions>();
        container.Register<ISimulationNctInsertRetrieveUserActions, SimulationNctInsertRetrieveUserActions>();
        container.Register<ISimulationBoardDriverUserAction, SimulationBoardDriverUserAction>();
        container.Register<ISimulationSensorsUserActions, SimulationSensorsUserActions>();
        container.Register<ISimulationErrorInjector, SimulationErrorInjector>();
    }

    public override void Initialize(IInjectionContainer container)
    {
        // The resolved instance is discarded; the call only makes the container create the shared
        // accessor during boot rather than on first use elsewhere.
        container.Resolve<ISimulationAccessor>();
    }
}
