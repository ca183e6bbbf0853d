// Stand-in for MaterialDesignThemes.Wpf.DialogHost (MaterialDesignThemes package), built on WPF's own controls: its
// content with, while IsOpen, a dimming overlay that shows DialogContent centred on top. OpenDialogCommand executed
// inside the host opens it on the command's parameter; CloseDialogCommand closes it (with no target, every open host).
// Loaded hosts are found by their Identifier.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf {
    /// <summary>
    /// Open hosts are kept in a static list that fills on Loaded and empties on Unloaded, so Find
    /// and CloseAllOpen see only hosts in a loaded tree. Unlike the MaterialDesignThemes
    /// DialogHost, this stub raises no opened or closing events and animates nothing.
    /// </summary>
    public class DialogHost : ContentControl {
        public static readonly RoutedCommand OpenDialogCommand = new RoutedCommand();
        public static readonly CloseDialogRoutedCommand CloseDialogCommand = new CloseDialogRoutedCommand();

        public static readonly DependencyProperty IdentifierProperty =
            DependencyProperty.Register(nameof(Identifier), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogHost),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty DialogContentProperty =
            DependencyProperty.Register(nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        private static readonly List<DialogHost> LoadedHosts = new List<DialogHost>();

        public DialogHost() {
            Template = CreateTemplate();
            CommandBindings.Add(new CommandBinding(OpenDialogCommand, (sender, e) => {
                if (e.Parameter != null) DialogContent = e.Parameter;
                IsOpen = true;
                e.Handled = true;
            }));
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (sender, e) => {
                IsOpen = false;
                e.Handled = true;
            }, (sender, e) => e.CanExecute = IsOpen));
            Loaded += (sender, e) => { if (!LoadedHosts.Contains(this)) LoadedHosts.Add(this); };
            Unloaded += (sender, e) => LoadedHosts.Remove(this);
        }

        public object Identifier {
            get => GetValue(IdentifierProperty);
            set => SetValue(IdentifierProperty, value);
        }

        public bool IsOpen {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DialogContent {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        /// <summary>The loaded host registered under this identifier, or null.</summary>
        internal static DialogHost Find(object identifier) => LoadedHosts.Find(host => Equals(host.Identifier, identifier));

        internal static void CloseAllOpen() {
            foreach (var host in LoadedHosts.ToArray())
                if (host.IsOpen) host.IsOpen = false;
        }

        private static ControlTemplate CreateTemplate() {
            var root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            var overlay = new FrameworkElementFactory(typeof(Border));
            overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            overlay.SetBinding(VisibilityProperty, new Binding(nameof(IsOpen)) {
                RelativeSource = RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter()
            });
            var card = new FrameworkElementFactory(typeof(Border));
            card.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            card.SetValue(Border.PaddingProperty, new Thickness(8));
            card.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            card.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            var dialog = new FrameworkElementFactory(typeof(ContentPresenter));
            dialog.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(DialogContent)) { RelativeSource = RelativeSource.TemplatedParent });
            card.AppendChild(dialog);
            overlay.AppendChild(card);
            root.AppendChild(overlay);

            return new ControlTemplate(typeof(DialogHost)) { VisualTree = root };
        }
    }

    /// <summary>
    /// The type of <see cref="DialogHost.CloseDialogCommand"/>: a routed command that, executed with no target, closes
    /// every open DialogHost instead of routing from the focused element.
    /// </summary>
    public sealed class CloseDialogRoutedCommand : RoutedCommand {
        /// <summary>
        /// This hides RoutedCommand.Execute rather than overriding it, so a null target closes
        /// every open host only when called through this type; called through ICommand or a
        /// RoutedCommand reference, it routes from keyboard focus as in WPF.
        /// </summary>
        public new void Execute(object parameter, IInputElement target) {
            if (target != null) base.Execute(parameter, target);
            else DialogHost.CloseAllOpen();
        }
    }
}
