// Compile-only stand-in for MaterialDesignThemes.Wpf.DialogHost (MaterialDesignThemes package).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf {
    public class DialogHost : ContentControl {
        public static readonly RoutedCommand OpenDialogCommand = new RoutedCommand();
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand();

        public static readonly DependencyProperty IdentifierProperty =
            DependencyProperty.Register(nameof(Identifier), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public object Identifier {
            get => GetValue(IdentifierProperty);
            set => SetValue(IdentifierProperty, value);
        }
    }
}
