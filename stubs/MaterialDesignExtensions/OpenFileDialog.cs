// Compile-only stand-in for MaterialDesignExtensions.Controls.OpenFileDialog (MaterialDesignExtensions package): no
// dialog is shown, every call answers cancelled.
using System.Threading.Tasks;
using MaterialDesignThemes.Wpf;

namespace MaterialDesignExtensions.Controls {
    public static class OpenFileDialog {
        public static Task<OpenFileDialogResult> ShowDialogAsync(DialogHost dialogHost, OpenFileDialogArguments args)
            => Task.FromResult(new OpenFileDialogResult(true, null));

        public static Task<OpenFileDialogResult> ShowDialogAsync(string dialogHostName, OpenFileDialogArguments args)
            => Task.FromResult(new OpenFileDialogResult(true, null));
    }
}
