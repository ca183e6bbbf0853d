using System;
using GalvoTro.WPF.Core.UiWorkerThread;

namespace GalvoTro.WPF.Core.Commands {
    /// <summary>
    /// Command whose action and condition take the command parameter as a T. A parameter that is
    /// not a T (null included) is passed as default(T); the parameterless members pass default(T).
    /// </summary>
    public class DelegateCommandLight<T> : IDelegateCommandLight {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommandLight(Action<T> execute, Func<T, bool> canExecute = null) {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute() => Evaluate(default(T));

        public void Execute() => _execute(default(T));

        bool System.Windows.Input.ICommand.CanExecute(object parameter) => Evaluate(Cast(parameter));

        void System.Windows.Input.ICommand.Execute(object parameter) => _execute(Cast(parameter));

        /// <summary>
        /// Raised on the UI thread, as for DelegateCommandLight.
        /// </summary>
        public void RaiseCanExecuteChanged() {
            if (CanExecuteChanged == null) return;
            UiThreadDispatcher.Post(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
        }

        private bool Evaluate(T parameter) => _canExecute?.Invoke(parameter) ?? true;

        private static T Cast(object parameter) => parameter is T value ? value : default(T);
    }
}
