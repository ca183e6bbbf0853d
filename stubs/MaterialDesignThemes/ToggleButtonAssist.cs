// Stand-in for MaterialDesignThemes.Wpf.ToggleButtonAssist (MaterialDesignThemes package), built on WPF's own
// controls: the attached properties the tools set on a ToggleButton. Its Background takes SwitchTrackOnBackground
// while checked and SwitchTrackOffBackground otherwise; while checked it shows OnContent (a PackIconKind as its
// PackIcon) in place of its own Content, which comes back when unchecked.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf {
    public static class ToggleButtonAssist {
        public static readonly DependencyProperty SwitchTrackOnBackgroundProperty =
            DependencyProperty.RegisterAttached("SwitchTrackOnBackground", typeof(SolidColorBrush), typeof(ToggleButtonAssist), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty SwitchTrackOffBackgroundProperty =
            DependencyProperty.RegisterAttached("SwitchTrackOffBackground", typeof(SolidColorBrush), typeof(ToggleButtonAssist), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty OnContentProperty =
            DependencyProperty.RegisterAttached("OnContent", typeof(object), typeof(ToggleButtonAssist), new PropertyMetadata(null, OnOnContentChanged));

        // What the button shows while checked (OnContent, or the PackIcon made for it), and its own Content put aside
        // meanwhile.
        private static readonly DependencyProperty ShownOnContentProperty =
            DependencyProperty.RegisterAttached("ShownOnContent", typeof(object), typeof(ToggleButtonAssist), new PropertyMetadata(null));

        private static readonly DependencyProperty OffContentProperty =
            DependencyProperty.RegisterAttached("OffContent", typeof(object), typeof(ToggleButtonAssist), new PropertyMetadata(null));

        private static readonly DependencyProperty IsTrackedProperty =
            DependencyProperty.RegisterAttached("IsTracked", typeof(bool), typeof(ToggleButtonAssist), new PropertyMetadata(false));

        public static void SetSwitchTrackOnBackground(DependencyObject element, SolidColorBrush value) => element.SetValue(SwitchTrackOnBackgroundProperty, value);

        public static void SetSwitchTrackOffBackground(DependencyObject element, SolidColorBrush value) => element.SetValue(SwitchTrackOffBackgroundProperty, value);

        public static void SetOnContent(DependencyObject element, object value) => element.SetValue(OnContentProperty, value);

        private static void OnOnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is not ToggleButton button) return;
            // Put the old on-content away first, so the button's own Content is what comes back.
            if (button.IsChecked == true && button.Content == button.GetValue(ShownOnContentProperty))
                button.Content = button.GetValue(OffContentProperty);
            button.SetValue(ShownOnContentProperty, e.NewValue is PackIconKind kind ? new PackIcon { Kind = kind } : e.NewValue);
            OnChanged(d, e);
        }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is not ToggleButton button) return;
            if (!(bool)button.GetValue(IsTrackedProperty)) {
                button.SetValue(IsTrackedProperty, true);
                button.Checked += (sender, args) => Update(button);
                button.Unchecked += (sender, args) => Update(button);
                button.Indeterminate += (sender, args) => Update(button);
            }
            Update(button);
        }

        private static void Update(ToggleButton button) {
            var isChecked = button.IsChecked == true;
            var background = button.GetValue(isChecked ? SwitchTrackOnBackgroundProperty : SwitchTrackOffBackgroundProperty) as Brush;
            if (background != null) button.Background = background;

            var onContent = button.GetValue(ShownOnContentProperty);
            if (onContent == null) return;
            if (isChecked && button.Content != onContent) {
                button.SetValue(OffContentProperty, button.Content);
                button.Content = onContent;
            } else if (!isChecked && button.Content == onContent) {
                button.Content = button.GetValue(OffContentProperty);
            }
        }
    }
}
