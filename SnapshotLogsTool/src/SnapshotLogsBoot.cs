/*
 * Bootstrapper for the main window and its view model. It registers the panel navigation and both
 * pages with the container, then opens the Backup page as the first view.
 */
using System.Windows;
using System.Windows.Threading;
using GalvoTro.CoreComponents.Extensions;
using GalvoTro.Injection;
using GalvoTro.Injection.Containers;
using GalvoTro.Injection.Exceptions;
using GalvoTro.WPF.Core.BootStrappers;
using GalvoTro.WPF.Core.Navigation;
using SnapshotLogsTool.Helpers;
using SnapshotLogsTool.Navigation;
using SnapshotLogsTool.Views;

namespace SnapshotLogsTool
{
    internal class SnapshotLogsBoot : PresentationBootstrapper<MainWindowView, MainWindowViewModel>
    {
        protected override void Register(IInjectionContainerRegister container)
        {
            container.Register<IMainPanelNavigation, MainPanelNavigation>();
            container.RegisterType<BackupView>();
            container.RegisterType<AboutView>();
            container.RegisterType<BackupViewModel>();
            container.RegisterType<AboutViewModel>();
        }
        protected override void Initialize(IInjectionContainer container)
        {
            base.Initialize(container);
            // Resolving IMainPanelNavigation yields the type registered above, and requesting
            // BackupView makes it the starting page.
            container.Resolve<IMainPanelNavigation>().RequestMainPanelNavigation<BackupView>();
        }
    }
}
