/*
 * Main window view model that exposes the panel navigator, so the window can bind to its commands
 * and state.
 */
using SnapshotLogsTool.Navigation;

namespace SnapshotLogsTool.Views
{
    internal class MainWindowViewModel : GalvoTro.WPF.Core.NotifierBase
    {
        public IMainPanelNavigation MainPanelNavigator { get; }

        public MainWindowViewModel(IMainPanelNavigation mainPanelNavigator)
        {
            MainPanelNavigator = mainPanelNavigator;
        }
    }
}
