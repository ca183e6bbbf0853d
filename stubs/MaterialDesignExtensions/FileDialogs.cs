// Part of the stand-in for the MaterialDesignExtensions package: what OpenFileDialog and SaveFileDialog share to show
// WPF's own file dialogs (Microsoft.Win32), owned by the window of a DialogHost.
using System.IO;
using System.Windows;
using MaterialDesignThemes.Wpf;

namespace MaterialDesignExtensions.Controls {
    internal static class FileDialogs {
        /// <summary>The window of the loaded DialogHost registered under this identifier, or null when none is.</summary>
        internal static Window OwnerOf(string dialogHostName) => OwnerOf(DialogHost.Find(dialogHostName));

        internal static Window OwnerOf(DialogHost dialogHost) => dialogHost == null ? null : Window.GetWindow(dialogHost);

        /// <summary>
        /// Shows the dialog with the arguments' filters (the same "Label|*.ext;*.x|Label2|*.y" syntax as Win32's) and
        /// current directory; the chosen file, or null when the user cancels.
        /// </summary>
        internal static FileInfo Show(Microsoft.Win32.FileDialog dialog, FileDialogArguments args, Window owner) {
            dialog.Filter = args.Filters ?? string.Empty;
            dialog.InitialDirectory = args.CurrentDirectory ?? string.Empty;
            var chosen = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
            return chosen == true ? new FileInfo(dialog.FileName) : null;
        }

        /// <summary>The patterns ("*.prm") of the filter at this 1-based index, or none.</summary>
        internal static string[] FilterPatterns(string filters, int index) {
            var parts = (filters ?? string.Empty).Split('|');
            var patternsPart = 2 * (index - 1) + 1;
            return index >= 1 && patternsPart < parts.Length ? parts[patternsPart].Split(';') : new string[0];
        }
    }
}
