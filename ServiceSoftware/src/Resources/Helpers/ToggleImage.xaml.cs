/*
 * Backs a user control that wraps a Material Design toggle button, ToggleImg, and exposes its
 * track colors, off and on icons, checked state and command as dependency properties. Each
 * property callback pushes its new value onto ToggleImg. The constructor subscribes to the
 * button's state events to copy its IsChecked back, so a binding on this control's IsChecked
 * follows the button in both directions. As with any registered default, a callback runs only once
 * a value differs from that default.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ServiceSoftware.Resources.Helpers
{
    public partial class ToggleImage : UserControl
    {
        public static readonly DependencyProperty FalseColorProperty =
            DependencyProperty.Register("FalseColor", typeof(Color), typeof(ToggleImage),
                new PropertyMetadata(default(Color), OnFalseColorPropertyChanged));
        public Color FalseColor
        {
            get
            {
                var value = GetValue(FalseColorProperty);
                return value != null ? (Color)value : _defaultFalseColor;
            }
            set { SetValue(FalseColorProperty, value); }
        }
        private static void OnFalseColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ToggleImage control)
                return;
            if (e.NewValue is not Color newValue)
                return;
            var brush = new SolidColorBrush(newValue);
            // The off color becomes the switch track background for the unchecked state, through
            // the ToggleButtonAssist attached property.
            ToggleButtonAssist.SetSwitchTrackOffBackground(control.ToggleImg, brush);
        }

        public static readonly DependencyProperty TrueColorProperty =
            DependencyProperty.Register("TrueColor", typeof(Color), typeof(ToggleImage),
                new PropertyMetadata(default(Color), OnTrueColorPropertyChanged));
        public Color TrueColor
        {
            get
            {
                var value = GetValue(TrueColorProperty);
                return value != null ? (Color)value : _defaultTrueColor;
            }
            set { SetValue(TrueColorProperty, value); }
        }
        private static void OnTrueColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ToggleImage control)
                return;
            if (e.NewValue is not Color newValue)
                return;
            var brush = new SolidColorBrush(newValue);
            // The on color becomes the switch track background for the checked state.
            ToggleButtonAssist.SetSwitchTrackOnBackground(control.ToggleImg, brush);
        }

        public static readonly DependencyProperty FalseKindProperty =
            DependencyProperty.Register("FalseKind", typeof(PackIconKind), typeof(ToggleImage),
                new PropertyMetadata(default(PackIconKind), OnFalseKindPropertyChanged));
        public PackIconKind FalseKind
        {
            get
            {
                var value = GetValue(FalseKindProperty);
                return value != null ? (PackIconKind)value : _defaultFalseKind;
            }
            set { SetValue(FalseKindProperty, value); }
        }
        private static void OnFalseKindPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ToggleImage control)
                return;
            if (e.NewValue is not PackIconKind newValue)
                return;
            // A new PackIcon is built on every change because a WPF element can have only one
            // parent.
            var packIcon = new PackIcon { Kind = newValue };
            // The off icon becomes the button's plain Content, whereas the on icon is placed in
            // ToggleButtonAssist.OnContent.
            control.ToggleImg.Content = packIcon;
        }

        public static readonly DependencyProperty TrueKindProperty =
            DependencyProperty.Register("TrueKind", typeof(PackIconKind), typeof(ToggleImage),
                new PropertyMetadata(default(PackIconKind), OnTrueKindPropertyChanged));
        public PackIconKind TrueKind
        {
            get
            {
                var value = GetValue(TrueKindProperty);
                return value != null ? (PackIconKind)value : _defaultTrueKind;
            }
            set { SetValue(TrueKindProperty, value); }
        }
        private static void OnTrueKindPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ToggleImage control)
                return;
            if (e.NewValue is not PackIconKind newValue)
                return;
            ToggleButtonAssist.SetOnContent(control.ToggleImg, new PackIcon { Kind = newValue });
        }

        /// <summary>
        /// Registered as bool? so that the indeterminate state can pass through bindings; the
        /// default is false.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleImage), new PropertyMetadata(false, OnIsCheckedPropertyChanged));
        public bool? IsChecked
        {
            get
            {
                var value = GetValue(IsCheckedProperty);
                // The getter reports both null and false as false, so an indeterminate button
                // reads as unchecked through this property.
                return value != null && (bool)value;
            }
            set { SetValue(IsCheckedProperty, value); }
        }
        private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ToggleImage control)
                return;
            // A null new value, which comes from the indeterminate state, is not forwarded, so
            // ToggleImg keeps its state.
            if (e.NewValue is not bool newValue)
                return;
            // Assigning the value ToggleImg already holds raises no Checked or Unchecked event,
            // which keeps the two-way sync from looping.
            control.ToggleImg.IsChecked = newValue;
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(ToggleImage), new PropertyMetadata(null, OnCommandPropertyChanged));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        private static void OnCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ToggleImage control) return;
            // A null value, or one that is not an ICommand, clears the button's command.
            control.ToggleImg.Command = e.NewValue as ICommand;
        }

        /// <summary>
        /// These fields are read only by the CLR getters, as fallbacks when GetValue yields null.
        /// </summary>
        private Color _defaultFalseColor = Colors.Red;
        private Color _defaultTrueColor = Colors.LightGreen;
        private PackIconKind _defaultFalseKind = PackIconKind.ToggleSwitchOffOutline;
        private PackIconKind _defaultTrueKind = PackIconKind.ToggleSwitch;

        public ToggleImage()
        {
            InitializeComponent();
            // All three state events share one handler, so checking, unchecking and becoming
            // indeterminate each copy the button's state into IsChecked.
            ToggleImg.Checked += ToggleImg_CheckedChange;
            ToggleImg.Unchecked += ToggleImg_CheckedChange;
            ToggleImg.Indeterminate += ToggleImg_CheckedChange;
        }

        private void ToggleImg_CheckedChange(object sender, RoutedEventArgs e)
        {
            IsChecked = ToggleImg.IsChecked;
        }
    }
}
