// Stand-in for MaterialDesignExtensions.Controls.FileDialogResult (MaterialDesignExtensions package).
using System.IO;

namespace MaterialDesignExtensions.Controls {
    public abstract class FileDialogResult {
        protected FileDialogResult(bool canceled, FileInfo fileInfo) {
            Canceled = canceled;
            FileInfo = fileInfo;
        }

        public bool Canceled { get; }
        public FileInfo FileInfo { get; }
    }
}
