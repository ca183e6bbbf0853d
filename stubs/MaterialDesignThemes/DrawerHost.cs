// Compile-only stand-in for MaterialDesignThemes.Wpf.DrawerHost (MaterialDesignThemes package).
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf {
    public class DrawerHost : ContentControl {
    }
}
