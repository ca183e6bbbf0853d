// Stand-in for MaterialDesignExtensions.Controls.SaveFileDialogArguments (MaterialDesignExtensions package).
namespace MaterialDesignExtensions.Controls {
    public class SaveFileDialogArguments : FileDialogArguments {
        public string Filename { get; set; }
        public bool ForceFileExtensionOfFileFilter { get; set; }
    }
}
