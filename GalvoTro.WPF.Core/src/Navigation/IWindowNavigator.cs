/*
 * Enumerates navigation commands keyed by Type, and requests main-panel navigation either by a
 * generic type constrained to INavigableView or by a runtime Type.
 */
using System;
using System.Collections.Generic;

namespace GalvoTro.WPF.Core.Navigation {
    public interface IWindowNavigator: IEnumerable<KeyValuePair<Type,INavigationCommand>> {
        NavigablePanelDependencyData NavigablePanelData { get;   }
        void NavigateToFirstView();
        void RequestMainPanelNavigation<T>()where T:INavigableView;
        void RequestMainPanelNavigation(Type targetType);
    }
}
