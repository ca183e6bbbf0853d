/*
 * Two registration modes for popup windows: Transient and TransientSingle.
 */
using System.Windows;

namespace GalvoTro.WPF.Core.WindowsPopupManager {
    public enum WindowRegistrationMode {
        Transient,
        TransientSingle
    }
}
