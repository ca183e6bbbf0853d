// Compile-only stand-in for MaterialDesignThemes.Wpf.Card (MaterialDesignThemes package).
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf {
    public class Card : ContentControl {
    }
}
