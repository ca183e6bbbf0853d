// Stand-in for MaterialDesignExtensions.Controls.OpenFileDialogResult (MaterialDesignExtensions package).
using System.IO;

namespace MaterialDesignExtensions.Controls {
    public class OpenFileDialogResult : FileDialogResult {
        public OpenFileDialogResult(bool canceled, FileInfo fileInfo) : base(canceled, fileInfo) {
        }
    }
}
