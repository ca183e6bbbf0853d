// Compile-only stand-in for MaterialDesignExtensions.Controls.FileDialogArguments (MaterialDesignExtensions package).
namespace MaterialDesignExtensions.Controls {
    public abstract class FileDialogArguments {
        public double? Width { get; set; }
        public string CurrentDirectory { get; set; }
        public string Filters { get; set; }
        public bool CreateNewDirectoryEnabled { get; set; }
    }
}
