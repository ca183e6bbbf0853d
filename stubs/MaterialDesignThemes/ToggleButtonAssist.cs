// Compile-only stand-in for MaterialDesignThemes.Wpf.ToggleButtonAssist (MaterialDesignThemes package): the attached
// properties the tools set.
using System.Windows;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf {
    public static class ToggleButtonAssist {
        public static readonly DependencyProperty SwitchTrackOnBackgroundProperty =
            DependencyProperty.RegisterAttached("SwitchTrackOnBackground", typeof(SolidColorBrush), typeof(ToggleButtonAssist), new PropertyMetadata(null));

        public static readonly DependencyProperty SwitchTrackOffBackgroundProperty =
            DependencyProperty.RegisterAttached("SwitchTrackOffBackground", typeof(SolidColorBrush), typeof(ToggleButtonAssist), new PropertyMetadata(null));

        public static readonly DependencyProperty OnContentProperty =
            DependencyProperty.RegisterAttached("OnContent", typeof(object), typeof(ToggleButtonAssist), new PropertyMetadata(null));

        public static void SetSwitchTrackOnBackground(DependencyObject element, SolidColorBrush value) => element.SetValue(SwitchTrackOnBackgroundProperty, value);

        public static void SetSwitchTrackOffBackground(DependencyObject element, SolidColorBrush value) => element.SetValue(SwitchTrackOffBackgroundProperty, value);

        public static void SetOnContent(DependencyObject element, object value) => element.SetValue(OnContentProperty, value);
    }
}
