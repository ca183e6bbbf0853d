/*
 * Extends ICommand with parameterless Execute and CanExecute, hiding ICommand's parameterized
 * versions.
 */
using System.Windows.Input;

namespace GalvoTro.WPF.Core.Commands {
    public interface IDelegateCommandLight : ICommand {

        void RaiseCanExecuteChanged();
        new void Execute();
        new bool CanExecute();
    }
}
