using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace GalvoTro.WPF.Core.Browsers {
    /// <summary>
    /// File and folder dialogs of the shell.
    /// </summary>
    public static class BrowserDialogManager {
        /// <summary>
        /// Asks for one existing file; null when the dialog is cancelled. A missing initial folder is
        /// ignored and the dialog opens where the shell chooses.
        /// </summary>
        public static FileInfo OpenFileBrowser(string filter, string title, string initialDirectory) {
            var dialog = new OpenFileDialog {
                Filter = filter,
                Title = title,
                CheckFileExists = true,
                Multiselect = false
            };
            if (!string.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory)) {
                dialog.InitialDirectory = initialDirectory;
            }
            return dialog.ShowDialog() == true ? new FileInfo(dialog.FileName) : null;
        }

        /// <summary>
        /// Opens the folder in the file explorer; a folder that does not exist is an error.
        /// </summary>
        public static void OpenFolderInExplorer(DirectoryInfo directory) {
            if (directory == null) throw new ArgumentNullException(nameof(directory));
            if (!directory.Exists) throw new DirectoryNotFoundException($"{directory.FullName} does not exist.");
            Process.Start(new ProcessStartInfo("explorer.exe", $"\"{directory.FullName}\"") { UseShellExecute = true });
        }
    }
}
