// Stand-in for MaterialDesignThemes.Wpf.ISnackbarMessageQueue (MaterialDesignThemes package): what the tools enqueue
// messages through; SnackbarMessageQueue implements it for a Snackbar to show.
namespace MaterialDesignThemes.Wpf {
    public interface ISnackbarMessageQueue {
        void Enqueue(object content);
    }
}
