// Stand-in for MaterialDesignExtensions.Controls.OpenFileDialog (MaterialDesignExtensions package), built on WPF's own
// Microsoft.Win32.OpenFileDialog, owned by the window of the DialogHost: answers the chosen file, or Canceled.
using System.Threading.Tasks;
using System.Windows;
using MaterialDesignThemes.Wpf;

namespace MaterialDesignExtensions.Controls {
    public static class OpenFileDialog {
        public static Task<OpenFileDialogResult> ShowDialogAsync(DialogHost dialogHost, OpenFileDialogArguments args)
            => Task.FromResult(Show(FileDialogs.OwnerOf(dialogHost), args));

        public static Task<OpenFileDialogResult> ShowDialogAsync(string dialogHostName, OpenFileDialogArguments args)
            => Task.FromResult(Show(FileDialogs.OwnerOf(dialogHostName), args));

        private static OpenFileDialogResult Show(Window owner, OpenFileDialogArguments args) {
            var file = FileDialogs.Show(new Microsoft.Win32.OpenFileDialog(), args, owner);
            return new OpenFileDialogResult(file == null, file);
        }
    }
}
