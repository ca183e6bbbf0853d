// Stand-in for MaterialDesignExtensions.Controls.OpenFileDialogArguments (MaterialDesignExtensions package).
namespace MaterialDesignExtensions.Controls {
    public class OpenFileDialogArguments : FileDialogArguments {
    }
}
