// Stand-in for MaterialDesignExtensions.Controls.FileDialogArguments (MaterialDesignExtensions package): the file
// dialogs honour CurrentDirectory and Filters; Width and CreateNewDirectoryEnabled mean nothing to WPF's own dialogs.
namespace MaterialDesignExtensions.Controls {
    public abstract class FileDialogArguments {
        public double? Width { get; set; }
        public string CurrentDirectory { get; set; }
        public string Filters { get; set; }
        public bool CreateNewDirectoryEnabled { get; set; }
    }
}
