// Stand-in for MaterialDesignThemes.Wpf.DrawerHost (MaterialDesignThemes package), built on WPF's own controls: its
// content in the middle, LeftDrawerContent along the left edge while IsLeftDrawerOpen, RightDrawerContent along the
// right edge while IsRightDrawerOpen, over a dimming overlay that closes the drawers when clicked. OpenDrawerCommand
// and CloseDrawerCommand (parameter Dock.Left or Dock.Right) open and close them from inside the host.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf {
    /// <summary>
    /// Drawers appear and vanish at once with no slide. Unlike the MaterialDesignThemes DrawerHost,
    /// this stub has only left and right drawers, with no top or bottom ones.
    /// </summary>
    public class DrawerHost : ContentControl {
        public static readonly RoutedCommand OpenDrawerCommand = new RoutedCommand();
        public static readonly RoutedCommand CloseDrawerCommand = new RoutedCommand();

        public static readonly DependencyProperty LeftDrawerContentProperty =
            DependencyProperty.Register(nameof(LeftDrawerContent), typeof(object), typeof(DrawerHost), new PropertyMetadata(null, OnDrawerContentChanged));

        public static readonly DependencyProperty RightDrawerContentProperty =
            DependencyProperty.Register(nameof(RightDrawerContent), typeof(object), typeof(DrawerHost), new PropertyMetadata(null, OnDrawerContentChanged));

        public static readonly DependencyProperty IsLeftDrawerOpenProperty =
            DependencyProperty.Register(nameof(IsLeftDrawerOpen), typeof(bool), typeof(DrawerHost),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsRightDrawerOpenProperty =
            DependencyProperty.Register(nameof(IsRightDrawerOpen), typeof(bool), typeof(DrawerHost),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public DrawerHost() {
            Template = CreateTemplate();
            // Without a Dock parameter, open means the left drawer and close means both.
            CommandBindings.Add(new CommandBinding(OpenDrawerCommand, (sender, e) => {
                // With no top or bottom drawer, a Dock.Top or Dock.Bottom parameter opens the left
                // drawer here, and in the close handler below it closes both drawers.
                if (ParameterDock(e.Parameter) == Dock.Right) IsRightDrawerOpen = true;
                else IsLeftDrawerOpen = true;
                e.Handled = true;
            }));
            CommandBindings.Add(new CommandBinding(CloseDrawerCommand, (sender, e) => {
                var dock = ParameterDock(e.Parameter);
                if (dock != Dock.Right) IsLeftDrawerOpen = false;
                if (dock != Dock.Left) IsRightDrawerOpen = false;
                e.Handled = true;
            }));
        }

        public object LeftDrawerContent {
            get => GetValue(LeftDrawerContentProperty);
            set => SetValue(LeftDrawerContentProperty, value);
        }

        public object RightDrawerContent {
            get => GetValue(RightDrawerContentProperty);
            set => SetValue(RightDrawerContentProperty, value);
        }

        public bool IsLeftDrawerOpen {
            get => (bool)GetValue(IsLeftDrawerOpenProperty);
            set => SetValue(IsLeftDrawerOpenProperty, value);
        }

        public bool IsRightDrawerOpen {
            get => (bool)GetValue(IsRightDrawerOpenProperty);
            set => SetValue(IsRightDrawerOpenProperty, value);
        }

        // The drawers' contents are logical children of the host, like its Content, so names and bindings inside them
        // resolve as anywhere else in the view.
        private static void OnDrawerContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var host = (DrawerHost)d;
            host.RemoveLogicalChild(e.OldValue);
            host.AddLogicalChild(e.NewValue);
        }

        protected override IEnumerator LogicalChildren {
            get {
                var children = new ArrayList();
                var content = base.LogicalChildren;
                while (content != null && content.MoveNext()) children.Add(content.Current);
                if (LeftDrawerContent != null) children.Add(LeftDrawerContent);
                if (RightDrawerContent != null) children.Add(RightDrawerContent);
                return children.GetEnumerator();
            }
        }

        private static Dock? ParameterDock(object parameter) {
            if (parameter is Dock dock) return dock;
            if (parameter is string text && Enum.TryParse(text, true, out Dock parsed)) return parsed;
            return null;
        }

        private static ControlTemplate CreateTemplate() {
            var root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            var overlay = new FrameworkElementFactory(typeof(Border));
            overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            var anyOpen = new MultiBinding { Converter = new AnyTrueToVisibilityConverter() };
            anyOpen.Bindings.Add(new Binding(nameof(IsLeftDrawerOpen)) { RelativeSource = RelativeSource.TemplatedParent });
            anyOpen.Bindings.Add(new Binding(nameof(IsRightDrawerOpen)) { RelativeSource = RelativeSource.TemplatedParent });
            overlay.SetBinding(VisibilityProperty, anyOpen);
            overlay.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler((sender, e) => {
                if (((FrameworkElement)sender).TemplatedParent is DrawerHost host) {
                    host.IsLeftDrawerOpen = false;
                    host.IsRightDrawerOpen = false;
                }
            }));
            root.AppendChild(overlay);

            root.AppendChild(CreateDrawer(HorizontalAlignment.Left, nameof(LeftDrawerContent), nameof(IsLeftDrawerOpen)));
            root.AppendChild(CreateDrawer(HorizontalAlignment.Right, nameof(RightDrawerContent), nameof(IsRightDrawerOpen)));
            return new ControlTemplate(typeof(DrawerHost)) { VisualTree = root };
        }

        private static FrameworkElementFactory CreateDrawer(HorizontalAlignment side, string contentPath, string isOpenPath) {
            var drawer = new FrameworkElementFactory(typeof(Border));
            drawer.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            drawer.SetValue(HorizontalAlignmentProperty, side);
            drawer.SetBinding(VisibilityProperty, new Binding(isOpenPath) {
                RelativeSource = RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter()
            });
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, new Binding(contentPath) { RelativeSource = RelativeSource.TemplatedParent });
            drawer.AppendChild(content);
            return drawer;
        }

        private sealed class AnyTrueToVisibilityConverter : IMultiValueConverter {
            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
                => Array.Exists(values, value => value is true) ? Visibility.Visible : Visibility.Collapsed;

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
                => throw new NotSupportedException();
        }
    }
}
