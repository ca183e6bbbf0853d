namespace GalvoTro.WPF.Core.Navigation {
    /// <summary>
    /// What the main panel shows: the view the last navigation brought, for a content host to bind
    /// to (Content="{Binding NavigablePanelData.CurrentView}").
    /// </summary>
    public class NavigablePanelDependencyData : NotifierBase {
        private INavigableView _currentView;

        public INavigableView CurrentView {
            get => _currentView;
            internal set {
                if (ReferenceEquals(_currentView, value)) return;
                _currentView = value;
                Notify();
            }
        }
    }
}
