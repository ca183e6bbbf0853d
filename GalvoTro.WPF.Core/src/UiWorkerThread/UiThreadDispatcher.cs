using System;
using System.Windows;
using System.Windows.Threading;

namespace GalvoTro.WPF.Core.UiWorkerThread {
    /// <summary>
    /// Runs work on the UI thread from any thread. The dispatcher is the one the bootstrapper ran
    /// on, else the application's; on the UI thread itself Dispatch runs the action at once.
    /// </summary>
    public static class UiThreadDispatcher {
        private static Dispatcher _dispatcher;

        /// <summary>
        /// Set by the bootstrapper, from the thread that builds the main window.
        /// </summary>
        internal static void Initialize(Dispatcher dispatcher) => _dispatcher = dispatcher;

        private static Dispatcher Dispatcher =>
            _dispatcher ?? Application.Current?.Dispatcher
            ?? throw new InvalidOperationException("No UI dispatcher: neither a bootstrapper nor an application has been started.");

        /// <summary>
        /// Runs the action on the UI thread and returns once it has run; its exception reaches the
        /// caller.
        /// </summary>
        public static void Dispatch(Action action, DispatcherPriority priority = DispatcherPriority.Normal) {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var dispatcher = Dispatcher;
            if (dispatcher.CheckAccess()) {
                action();
                return;
            }
            dispatcher.Invoke(action, priority);
        }

        /// <summary>
        /// Queues the action on the UI thread and returns at once; queued actions run in order.
        /// </summary>
        public static DispatcherOperation DispatchAsync(Action action, DispatcherPriority priority = DispatcherPriority.Normal) {
            if (action == null) throw new ArgumentNullException(nameof(action));
            return Dispatcher.BeginInvoke(action, priority);
        }

        /// <summary>
        /// Runs the action now on the UI thread, else queues it there without waiting, so a worker
        /// holding a lock the UI thread waits for cannot deadlock.
        /// </summary>
        internal static void Post(Action action) {
            var dispatcher = Dispatcher;
            if (dispatcher.CheckAccess()) {
                action();
                return;
            }
            dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
        }
    }
}
