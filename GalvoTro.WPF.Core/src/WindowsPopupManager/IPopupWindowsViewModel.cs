/*
 * Single OnClose callback that popup window view models implement.
 */
namespace GalvoTro.WPF.Core.WindowsPopupManager {
    public interface IPopupWindowsViewModel {
        void OnClose();
    }
}
