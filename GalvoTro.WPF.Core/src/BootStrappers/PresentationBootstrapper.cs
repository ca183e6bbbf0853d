using System;
using System.Windows;
using System.Windows.Threading;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;
using GalvoTro.Injection.Containers.Implementation;
using GalvoTro.WPF.Core.Navigation;
using GalvoTro.WPF.Core.UiWorkerThread;

namespace GalvoTro.WPF.Core.BootStrappers {
    /// <summary>
    /// Starts a desktop tool: builds the container, registers the main window and its view model
    /// (one of each), lets the tool register its own types, initializes, and returns the main
    /// window for Application.Run. OnExit disposes the container.
    /// </summary>
    public abstract class PresentationBootstrapper<TWindow, TViewModel>
        where TWindow : Window
        where TViewModel : class {
        private IInjectionContainer _container;

        protected abstract void Register(IInjectionContainerRegister container);

        /// <summary>
        /// Runs once everything is registered, before the main window is built.
        /// </summary>
        protected virtual void Initialize(IInjectionContainer container) {
        }

        /// <summary>
        /// Must be called on the UI thread, which becomes the thread UiThreadDispatcher and the
        /// navigators work on. Navigators build their views through this container.
        /// </summary>
        public Window Run() {
            if (_container != null) throw new InvalidOperationException($"{GetType().Name} is already running.");

            UiThreadDispatcher.Initialize(Dispatcher.CurrentDispatcher);
            var container = new InjectionContainer();
            _container = container;
            WindowNavigator.ViewResolver = type => container.Resolve<INavigableView>(type);

            container.RegisterType<TWindow>(LifeTime.Singleton);
            container.RegisterType<TViewModel>(LifeTime.Singleton);
            Register(container);
            Initialize(container);
            return container.Resolve<TWindow>();
        }

        /// <summary>
        /// Handler of Application.Exit: disposes the container and the singletons it built.
        /// </summary>
        public void OnExit(object sender, ExitEventArgs e) {
            var container = _container;
            _container = null;
            container?.Dispose();
        }
    }
}
