// Stand-in for MaterialDesignExtensions.Controls.SaveFileDialogResult (MaterialDesignExtensions package).
using System.IO;

namespace MaterialDesignExtensions.Controls {
    public class SaveFileDialogResult : FileDialogResult {
        public SaveFileDialogResult(bool canceled, FileInfo fileInfo) : base(canceled, fileInfo) {
        }
    }
}
