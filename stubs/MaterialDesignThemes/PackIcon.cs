// Stand-in for MaterialDesignThemes.Wpf.PackIcon (MaterialDesignThemes package), built on WPF's own controls: a 16x16
// Path filled with Foreground, drawing a simple shape for each PackIconKind on a 24x24 grid.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MaterialDesignThemes.Wpf {
    public class PackIcon : Control {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
                new PropertyMetadata(default(PackIconKind), (d, e) => ((PackIcon)d).UpdateData()));

        private static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(Geometry), typeof(PackIcon), new PropertyMetadata(null));

        public PackIcon() {
            Width = 16;
            Height = 16;
            Template = CreateTemplate();
            UpdateData();
        }

        public PackIconKind Kind {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        private void UpdateData() => SetValue(DataProperty, Geometry.Parse(Kind switch {
            PackIconKind.Circle => "M12,2 A10,10 0 1 1 12,22 A10,10 0 1 1 12,2 Z",
            // An arrow into, or out of, a bar standing for the network.
            PackIconKind.DownloadNetworkOutline => "M10,2 H14 V10 H18 L12,16 L6,10 H10 Z M3,19 H21 V21 H3 Z",
            PackIconKind.UploadNetworkOutline => "M12,2 L18,8 H14 V16 H10 V8 H6 Z M3,19 H21 V21 H3 Z",
            // A filled switch track with its knob on the right, or an outlined track with its knob on the left.
            PackIconKind.ToggleSwitch => "F0 M7,6 H17 A6,6 0 0 1 17,18 H7 A6,6 0 0 1 7,6 Z M17,8 A4,4 0 1 1 17,16 A4,4 0 1 1 17,8 Z",
            PackIconKind.ToggleSwitchOffOutline =>
                "F0 M7,6 H17 A6,6 0 0 1 17,18 H7 A6,6 0 0 1 7,6 Z M7,8 A4,4 0 0 0 7,16 H17 A4,4 0 0 0 17,8 Z M7,9 A3,3 0 1 0 7,15 A3,3 0 1 0 7,9 Z",
            _ => "M4,4 H20 V20 H4 Z"
        }));

        private static ControlTemplate CreateTemplate() {
            var box = new FrameworkElementFactory(typeof(Viewbox));
            var canvas = new FrameworkElementFactory(typeof(Canvas));
            canvas.SetValue(WidthProperty, 24.0);
            canvas.SetValue(HeightProperty, 24.0);
            var path = new FrameworkElementFactory(typeof(Path));
            path.SetBinding(Path.DataProperty, new Binding { Path = new PropertyPath(DataProperty), RelativeSource = RelativeSource.TemplatedParent });
            path.SetBinding(Shape.FillProperty, new Binding(nameof(Foreground)) { RelativeSource = RelativeSource.TemplatedParent });
            canvas.AppendChild(path);
            box.AppendChild(canvas);
            return new ControlTemplate(typeof(PackIcon)) { VisualTree = box };
        }
    }
}
