// Compile-only stand-in for MaterialDesignExtensions.Controls.SaveFileDialog (MaterialDesignExtensions package): no
// dialog is shown, every call answers cancelled.
using System.Threading.Tasks;
using MaterialDesignThemes.Wpf;

namespace MaterialDesignExtensions.Controls {
    public static class SaveFileDialog {
        public static Task<SaveFileDialogResult> ShowDialogAsync(DialogHost dialogHost, SaveFileDialogArguments args)
            => Task.FromResult(new SaveFileDialogResult(true, null));

        public static Task<SaveFileDialogResult> ShowDialogAsync(string dialogHostName, SaveFileDialogArguments args)
            => Task.FromResult(new SaveFileDialogResult(true, null));
    }
}
