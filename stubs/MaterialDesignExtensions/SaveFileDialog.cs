// Stand-in for MaterialDesignExtensions.Controls.SaveFileDialog (MaterialDesignExtensions package), built on WPF's own
// Microsoft.Win32.SaveFileDialog, owned by the window of the DialogHost: proposes the arguments' Filename, answers the
// chosen file (with ForceFileExtensionOfFileFilter, given the chosen filter's extension when it has none of its
// patterns), or Canceled.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MaterialDesignThemes.Wpf;

namespace MaterialDesignExtensions.Controls {
    public static class SaveFileDialog {
        public static Task<SaveFileDialogResult> ShowDialogAsync(DialogHost dialogHost, SaveFileDialogArguments args)
            => Task.FromResult(Show(FileDialogs.OwnerOf(dialogHost), args));

        public static Task<SaveFileDialogResult> ShowDialogAsync(string dialogHostName, SaveFileDialogArguments args)
            => Task.FromResult(Show(FileDialogs.OwnerOf(dialogHostName), args));

        private static SaveFileDialogResult Show(Window owner, SaveFileDialogArguments args) {
            var dialog = new Microsoft.Win32.SaveFileDialog { FileName = args.Filename ?? string.Empty };
            if (args.ForceFileExtensionOfFileFilter) {
                // Win32 itself adds the first filter's extension to a name typed without one.
                dialog.DefaultExt = Extension(FileDialogs.FilterPatterns(args.Filters, 1).FirstOrDefault());
                dialog.AddExtension = true;
            }
            var file = FileDialogs.Show(dialog, args, owner);
            if (file == null) return new SaveFileDialogResult(true, null);

            if (args.ForceFileExtensionOfFileFilter) {
                var patterns = FileDialogs.FilterPatterns(args.Filters, dialog.FilterIndex);
                var extensions = patterns.Select(Extension).Where(extension => extension.Length > 0).ToArray();
                if (extensions.Length > 0 && !extensions.Any(extension => file.Name.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))
                    file = new FileInfo(file.FullName + extensions[0]);
            }
            return new SaveFileDialogResult(false, file);
        }

        /// <summary>The extension (".prm") a filter pattern ("*.prm") names; empty for none or a wildcard one.</summary>
        private static string Extension(string pattern) {
            var extension = Path.GetExtension(pattern?.Trim() ?? string.Empty);
            return extension.Contains('*') || extension.Contains('?') ? string.Empty : extension;
        }
    }
}
