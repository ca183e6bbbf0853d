// Compile-only stand-in for MaterialDesignThemes.Wpf.ISnackbarMessageQueue (MaterialDesignThemes package).
namespace MaterialDesignThemes.Wpf {
    public interface ISnackbarMessageQueue {
        void Enqueue(object content);
    }
}
