using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalvoTro.WPF.Core.UiWorkerThread;

namespace GalvoTro.WPF.Core.Navigation {
    /// <summary>
    /// Base of the navigators: one navigation command per registered view type, in registration
    /// order. Navigating builds the target view (through the resolver the bootstrapper sets, so
    /// the container's lifetime of the view applies), tells the views being left and entered,
    /// shows it in NavigablePanelData, selects its command, then calls OnNavigationExecuted.
    /// </summary>
    public abstract class WindowNavigator : NotifierBase, IWindowNavigator {
        private readonly List<KeyValuePair<Type, INavigationCommand>> _commands = new List<KeyValuePair<Type, INavigationCommand>>();
        private Type _currentType;

        /// <summary>
        /// Builds a view of the given type; set by the bootstrapper before anything is resolved.
        /// </summary>
        internal static Func<Type, INavigableView> ViewResolver { get; set; }

        public NavigablePanelDependencyData NavigablePanelData { get; } = new NavigablePanelDependencyData();

        /// <summary>
        /// Registers T under the given name and returns its command, for the caller to list in its
        /// menu. A type is registered once.
        /// </summary>
        protected INavigationCommand AddNavigationView<T>(string name) where T : INavigableView {
            var type = typeof(T);
            if (Find(type) != null) throw new ArgumentException($"{type.FullName} is already registered in {GetType().Name}.");
            var command = new NavigationCommand(name, type, () => RequestMainPanelNavigation(type));
            _commands.Add(new KeyValuePair<Type, INavigationCommand>(type, command));
            return command;
        }

        /// <summary>
        /// Called on the UI thread after each navigation, also when the current view was requested
        /// again.
        /// </summary>
        protected abstract void OnNavigationExecuted(INavigationCommand command);

        public void NavigateToFirstView() {
            if (_commands.Count == 0) throw new InvalidOperationException($"{GetType().Name} has no registered view.");
            RequestMainPanelNavigation(_commands[0].Key);
        }

        public void RequestMainPanelNavigation<T>() where T : INavigableView => RequestMainPanelNavigation(typeof(T));

        /// <summary>
        /// The type must have been registered with AddNavigationView. The navigation itself is
        /// queued on the UI thread, so a request made while the container is still building
        /// objects (from a constructor) runs once that is done.
        /// </summary>
        public void RequestMainPanelNavigation(Type targetType) {
            if (targetType == null) throw new ArgumentNullException(nameof(targetType));
            var command = Find(targetType) ?? throw new ArgumentException($"{targetType.FullName} is not registered in {GetType().Name}.", nameof(targetType));
            UiThreadDispatcher.DispatchAsync(() => Navigate(targetType, command));
        }

        private void Navigate(Type targetType, INavigationCommand command) {
            var current = NavigablePanelData.CurrentView;
            if (targetType == _currentType && current != null) {
                current.NavigateToItSelfRequested();
            }
            else {
                var resolver = ViewResolver ?? throw new InvalidOperationException("No view resolver: the navigation needs a started PresentationBootstrapper.");
                var view = resolver(targetType);
                current?.NavigateFromCurrentRequested();
                _currentType = targetType;
                NavigablePanelData.CurrentView = view;
                view.NavigateToCurrentRequested();
            }

            foreach (var pair in _commands) {
                pair.Value.IsSelected = pair.Key == targetType;
            }
            OnNavigationExecuted(command);
        }

        private INavigationCommand Find(Type type) => _commands.FirstOrDefault(c => c.Key == type).Value;

        public IEnumerator<KeyValuePair<Type, INavigationCommand>> GetEnumerator() => _commands.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
