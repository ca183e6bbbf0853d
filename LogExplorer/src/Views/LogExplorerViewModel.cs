/*
 * Holds only the shared main-panel navigation object, exposed to the main view's bindings as
 * MainPanelNavigator.
 */
using GalvoTro.WPF.Core;
using LogExplorer.Navigation;

namespace LogExplorer.Views
{
    internal class LogExplorerViewModel : NotifierBase
    {
        public IMainPanelNavigation MainPanelNavigator { get; }

        public LogExplorerViewModel(IMainPanelNavigation mainPanelNavigator)
        {
            MainPanelNavigator = mainPanelNavigator;
        }
    }
}
