// Stand-in for MaterialDesignThemes.Wpf.PopupBox (MaterialDesignThemes package), built on WPF's own controls: a
// ToggleButton showing ToggleContent, bound to IsPopupOpen, and a Popup below it showing PopupContent while
// IsPopupOpen; with StaysOpen false a click outside closes it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace MaterialDesignThemes.Wpf {
    /// <summary>
    /// The popup always opens below the toggle, because this stub has no placement or mouse-over
    /// mode like the MaterialDesignThemes PopupBox.
    /// </summary>
    public class PopupBox : ContentControl {
        public static readonly DependencyProperty ToggleContentProperty =
            DependencyProperty.Register(nameof(ToggleContent), typeof(object), typeof(PopupBox), new PropertyMetadata(null));

        public static readonly DependencyProperty PopupContentProperty =
            DependencyProperty.Register(nameof(PopupContent), typeof(object), typeof(PopupBox), new PropertyMetadata(null));

        public static readonly DependencyProperty StaysOpenProperty =
            DependencyProperty.Register(nameof(StaysOpen), typeof(bool), typeof(PopupBox), new PropertyMetadata(false));

        public static readonly DependencyProperty IsPopupOpenProperty =
            DependencyProperty.Register(nameof(IsPopupOpen), typeof(bool), typeof(PopupBox),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public PopupBox() {
            Template = CreateTemplate();
        }

        public object ToggleContent {
            get => GetValue(ToggleContentProperty);
            set => SetValue(ToggleContentProperty, value);
        }

        public object PopupContent {
            get => GetValue(PopupContentProperty);
            set => SetValue(PopupContentProperty, value);
        }

        public bool StaysOpen {
            get => (bool)GetValue(StaysOpenProperty);
            set => SetValue(StaysOpenProperty, value);
        }

        public bool IsPopupOpen {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }

        private static ControlTemplate CreateTemplate() {
            var root = new FrameworkElementFactory(typeof(Grid));

            var toggle = new FrameworkElementFactory(typeof(ToggleButton));
            toggle.SetBinding(ContentControl.ContentProperty, TemplatedParent(nameof(ToggleContent)));
            toggle.SetBinding(ToggleButton.IsCheckedProperty, TemplatedParent(nameof(IsPopupOpen)));
            root.AppendChild(toggle);

            var popup = new FrameworkElementFactory(typeof(Popup));
            popup.SetBinding(Popup.IsOpenProperty, TemplatedParent(nameof(IsPopupOpen)));
            // StaysOpen is only passed on to the WPF Popup, so false means a click outside closes
            // it. A button clicked inside the popup leaves it open, whereas the
            // MaterialDesignThemes PopupBox closes on such a click unless StaysOpen is true.
            popup.SetBinding(Popup.StaysOpenProperty, TemplatedParent(nameof(StaysOpen)));
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            border.SetValue(Border.BorderBrushProperty, SystemColors.ActiveBorderBrush);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, TemplatedParent(nameof(PopupContent)));
            border.AppendChild(content);
            popup.AppendChild(border);
            root.AppendChild(popup);

            return new ControlTemplate(typeof(PopupBox)) { VisualTree = root };
        }

        private static Binding TemplatedParent(string path)
            => new Binding(path) { RelativeSource = RelativeSource.TemplatedParent };
    }
}
