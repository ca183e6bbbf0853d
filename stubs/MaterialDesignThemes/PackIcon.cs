// Compile-only stand-in for MaterialDesignThemes.Wpf.PackIcon (MaterialDesignThemes package).
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf {
    public class PackIcon : Control {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(default(PackIconKind)));

        public PackIconKind Kind {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }
}
