/*
 * Wires the supervision module into the injection container and starts it. Register maps each
 * supervision service interface to one implementation, mostly as singletons. It also adds every
 * concrete work action and request action found by an assembly scan as singleton collections.
 * Initialize then resolves the actions resolver to load all actions and their simulation. It also
 * resolves the events inspector and the features-actions factory, so those singletons exist once
 * boot has run.
 */
using ExtensionMethods;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;
using Supervision.Management.ETA;
using Supervision.Management.FeaturesActions;
using Supervision.Management.FeaturesActions.Features;
using Supervision.Management.Managers;
using Supervision.Management.WorkActions.Helpers;
using System.Linq;
using System.Reflection;

namespace Supervision.Management;

/// <summary>
/// Class BootStrapper
/// </summary>
/// <seealso cref="BootStrapperCore" />
public sealed class SupervisionManagementBoot : BootStrapperCore
{
    /// <summary>
    /// Registers the specified container.
    /// </summary>
    /// <param name="container">The container.</param>
    public override void Register(IInjectionContainerRegister container)
    {
        // Each mapping that passes LifeTime.Singleton yields one shared instance, so state held by
        // these managers is seen by every work action that receives them.
        container.Register<INomenclatureConfigurator, NomenclatureConfigurator>(LifeTime.Singleton);
        container.Register<IManufacturingOrderGenerator, ManufacturingOrderGenerator>(LifeTime.Singleton);
        container.Register<IManufacturingOrderDatasManager, ManufacturingOrderDatasManager>(LifeTime.Singleton);
        container.Register<IManufacturingOrderTreeManager, ManufacturingOrderTreeManager>(LifeTime.Singleton);
        container.Register<IManufacturingOrderStatusManager, ManufacturingOrderStatusManager>(LifeTime.Singleton);
        container.Register<ISupervisionCore, SupervisionCore>(LifeTime.Singleton);
        container.Register<IEventsInspector, EventsInspector>(LifeTime.Singleton);
        container.Register<IActionsResolver, ActionsResolver>(LifeTime.Singleton);
        container.Register<ILocationManager, LocationManager>(LifeTime.Singleton);
        container.Register<IWorkActionController, WorkActionController>(LifeTime.Singleton);
        container.Register<IModuleReference, ModuleReference>(LifeTime.Singleton);
        container.Register<ISupervisionCanceller, SupervisionCanceller>(LifeTime.Singleton);
        container.Register<IPriorityManager, PriorityManager>(LifeTime.Singleton);
        container.Register<IFeaturesActionsFactory, FeaturesActionsFactory>(LifeTime.Singleton);
        container.Register<IFeatureLoadingTwoNctInserted, FeatureLoadingTwoNctInserted>(LifeTime.Singleton);
        // IEstimTimeManager is served by InstrumentTaskPlanner, which work actions receive through
        // the WorkActionBase constructor.
        container.Register<IEstimTimeManager, InstrumentTaskPlanner>(LifeTime.Singleton);
        // No lifetime is passed here, so this mapping takes the container's default lifetime
        // rather than Singleton.
        container.Register<IThermoLogFile, ThermoLogFile>();
        // Each scan looks in the assembly that defines the given base type, so a new IWorkAction
        // or IRequestAction class in that assembly is registered without editing this method.
        RegisterActions<CommonData.Interfaces.IWorkAction>(container, typeof(WorkActions.WorkActionBase));
        RegisterActions<CommonData.Interfaces.IRequestAction>(container, typeof(RequestAction.RequestActionBase));
    }

    /// <summary>
    /// Initializes the specified dependency injection.
    /// </summary>
    /// <param name="container">The container.</param>
    public override void Initialize(IInjectionContainer container)
    {
        var actionsResolver = container.Resolve<IActionsResolver>();
        // The simulation of work actions is loaded after all actions have been resolved by the
        // same resolver.
        actionsResolver.ResolveAllActions();
        actionsResolver.LoadWorkActionsSimulation();
        // The returned instance is discarded; resolving the singleton here only forces it to be
        // built during Initialize instead of on first use.
        container.Resolve<IEventsInspector>();

        container.Resolve<IFeaturesActionsFactory>();
    }

    private static void RegisterActions<T>(IInjectionContainerRegister container, Type type)
        where T : class
    {
        // Gathers every concrete type in the assembly of type that implements T; if none match, an
        // empty array is passed to RegisterCollection.
        var types = Assembly.GetAssembly(type)
                            .GetConcreteTypeThatImplementInterface<T>()
                            .ToArray();

        container.RegisterCollection<T>(types, LifeTime.Singleton);
    }
}
