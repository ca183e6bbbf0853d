using System;
using System.Windows.Input;

namespace ServiceSoftware.Views
{
    /// <summary>
    /// ICommand built from delegates. CanExecuteChanged forwards to
    /// CommandManager.RequerySuggested, so WPF re-evaluates CanExecute on its own schedule or on
    /// Refresh.
    /// </summary>
    public class AnotherCommandImplementation : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public AnotherCommandImplementation(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public AnotherCommandImplementation(Action<object> execute, Func<object, bool> canExecute)
        {
            // A null action is rejected here, so Execute never calls a null delegate.
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            _execute = execute;
            // A null predicate is replaced with one that always returns true, so the command is
            // always enabled.
            _canExecute = canExecute ?? (x => true);
        }

        /// <summary>
        /// Determines whether this <see cref="AnotherCommandImplementation" /> can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        /// <returns>
        /// true if this command can be executed; otherwise, false.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }

        /// <summary>
        /// Executes the <see cref="AnotherCommandImplementation" /> on the current command target.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Occurs when changes occur that affect whether the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // RequerySuggested holds handlers weakly, so subscribers must keep their own reference
            // to the handler.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Refresh()
        {
            // Asks WPF to requery every command, not only this one.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
