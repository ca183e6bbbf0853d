/*
 * Configures the dependency injection container and opens the log view once startup finishes.
 * Every registration uses a singleton lifetime. As a result, each view, view model and manager is
 * created only once and keeps its state across navigations. Initialize runs the base
 * initialization first, then resolves the navigation service from the finished container.
 */
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;
using GalvoTro.WPF.Core.BootStrappers;
using LogExplorer.Interfaces;
using LogExplorer.Managers;
using LogExplorer.Navigation;
using LogExplorer.Views;

namespace LogExplorer;

internal class LogExplorerBoot : PresentationBootstrapper<LogExplorerView, LogExplorerViewModel>
{
    protected override void Register(IInjectionContainerRegister container)
    {
        container.Register<IMainPanelNavigation, MainPanelNavigation>(LifeTime.Singleton);

        // Views and view models are registered as concrete types, so they are resolved by their
        // own class rather than through an interface.
        container.RegisterType<LogView>(LifeTime.Singleton);
        container.RegisterType<ManufacturingOrderView>(LifeTime.Singleton);
        container.RegisterType<InstrumentView>(LifeTime.Singleton);
        container.RegisterType<AboutView>(LifeTime.Singleton);

        container.RegisterType<LogViewModel>(LifeTime.Singleton);
        container.RegisterType<ManufacturingOrderViewModel>(LifeTime.Singleton);
        container.RegisterType<InstrumentViewModel>(LifeTime.Singleton);
        container.RegisterType<AboutViewModel>(LifeTime.Singleton);

        container.Register<IFilterManagement, FilterManagement>(LifeTime.Singleton);
        container.Register<ISupervisionManagement, SupervisionManagement>(LifeTime.Singleton);
        container.Register<IDatabaseManagement, DatabaseManagement>(LifeTime.Singleton);
    }

    protected override void Initialize(IInjectionContainer container)
    {
        base.Initialize(container);
        // Makes the log view the first content of the main panel, after the base initialization
        // has run.
        container.Resolve<IMainPanelNavigation>().RequestMainPanelNavigation<LogView>();
    }
}
