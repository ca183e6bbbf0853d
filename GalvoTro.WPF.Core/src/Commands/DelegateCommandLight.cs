using System;
using GalvoTro.WPF.Core.UiWorkerThread;

namespace GalvoTro.WPF.Core.Commands {
    /// <summary>
    /// Command over an action and an optional condition (none means always executable). Execute
    /// runs the action whatever the condition says: the condition only drives the bound controls.
    /// </summary>
    public class DelegateCommandLight : IDelegateCommandLight {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommandLight(Action execute, Func<bool> canExecute = null) {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute() => _canExecute?.Invoke() ?? true;

        public void Execute() => _execute();

        bool System.Windows.Input.ICommand.CanExecute(object parameter) => CanExecute();

        void System.Windows.Input.ICommand.Execute(object parameter) => Execute();

        /// <summary>
        /// Raised on the UI thread, since the bound controls re-query the condition there: at once
        /// when called on it, else queued. Nothing is dispatched while no control listens.
        /// </summary>
        public void RaiseCanExecuteChanged() {
            if (CanExecuteChanged == null) return;
            UiThreadDispatcher.Post(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
        }
    }
}
