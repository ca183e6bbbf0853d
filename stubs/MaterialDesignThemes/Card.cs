// Stand-in for MaterialDesignThemes.Wpf.Card (MaterialDesignThemes package), built on WPF's own controls: a
// ContentControl showing its content.
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf {
    public class Card : ContentControl {
    }
}
