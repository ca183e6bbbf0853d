/*
 * Manages popup windows identified by a struct-constrained name type. Show and ShowDialog open
 * them, and their overloads hand a view model typed as T to loadAction. Windows close one at a
 * time by view model reference, or all together.
 */
using System;

namespace GalvoTro.WPF.Core.WindowsPopupManager {
    public interface IWindowsPopupManager<TWindowsName> where TWindowsName : struct {
        bool IsShowingDialogWindow { get;   }

        void CloseWindows(IPopupWindowsViewModel viewModelReference);
        void CloseAllWindows();
        void ShowDialog(TWindowsName name);
        void ShowDialog<T>(TWindowsName name,Action<T> loadAction) where T:class,IPopupWindowsViewModel;
        void Show(TWindowsName name);
        void Show<T>(TWindowsName name, Action<T> loadAction) where T : class,IPopupWindowsViewModel;
    }
}
