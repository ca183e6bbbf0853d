/*
 * A WPF user control that pairs a radio button with two coloured LED ellipses, a position label, a
 * numeric text box and two save buttons. The constructor binds its dependency properties to those
 * child elements, using the control itself as the binding source, so a host sets the properties
 * and the visuals follow. Numeric input is checked in two stages. Keystrokes that are not digits
 * are rejected before they reach the box. Each resulting text is then checked against
 * MinRange..MaxRange and replaced with MaxRange when it falls outside. Both save buttons share one
 * enabled flag, and the two ICommand properties hold commands supplied by the host.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ServiceSoftware.UserControls
{
    /// <summary>
    /// RadioButtonLedAndText.xaml 的交互逻辑
    /// </summary>
    public partial class RadioButtonLedAndText : UserControl, INotifyPropertyChanged
    {
        #region DependencyProperty
        /// <summary>
        /// Drives the radio button's IsChecked through a two-way binding set up in the constructor,
        /// so clicks on the button flow back into this property.
        /// </summary>
        public static DependencyProperty IsRadioCheckedProperty = DependencyProperty.Register("IsRadioChecked", typeof(bool), typeof(RadioButtonLedAndText), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// MinRange and MaxRange both default to 0, and IsValidValue treats equal bounds as "no
        /// range", so by default any text is accepted.
        /// </summary>
        public static DependencyProperty MinRangeProperty = DependencyProperty.Register("MinRange",
         typeof(int), typeof(RadioButtonLedAndText), new FrameworkPropertyMetadata(0));
        public static DependencyProperty MaxRangeProperty = DependencyProperty.Register("MaxRange",
            typeof(int), typeof(RadioButtonLedAndText), new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty EnableSaveButtonProperty = DependencyProperty.Register("EnableSaveButton",
         typeof(bool), typeof(RadioButtonLedAndText),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The registered name is "LedColor1Value", matching the CLR wrapper and the binding path
        /// used in the constructor; the HotPink brush is the colour shown until a host assigns one.
        /// </summary>
        public static readonly DependencyProperty LedColor1Property = DependencyProperty.Register("LedColor1Value", typeof(SolidColorBrush),
         typeof(RadioButtonLedAndText),
            new FrameworkPropertyMetadata(new SolidColorBrush(Colors.HotPink),new PropertyChangedCallback(OnColorChanged)));

        public static readonly DependencyProperty LedColor2Property = DependencyProperty.Register("LedColor2Value", typeof(SolidColorBrush),
         typeof(RadioButtonLedAndText),
            new FrameworkPropertyMetadata(new SolidColorBrush(Colors.HotPink), new PropertyChangedCallback(OnColorChanged)));

        /// <summary>
        /// Defaults to "0" so the position label shows a number before any value is set.
        /// </summary>
        public static readonly DependencyProperty LedPositionTextProperty = DependencyProperty.Register("LedPositionText",
        typeof(string), typeof(RadioButtonLedAndText),
           new FrameworkPropertyMetadata("0", new PropertyChangedCallback(OnLedPositionTextChanged)));

        public static readonly DependencyProperty SaveLedCurrentCommandProperty = DependencyProperty.Register("SaveLedCurrentCommand",
          typeof(ICommand), typeof(RadioButtonLedAndText),
          new UIPropertyMetadata(null));

        public static readonly DependencyProperty SaveLedPositionCommandProperty = DependencyProperty.Register("SaveLedPositionCommand",
          typeof(ICommand), typeof(RadioButtonLedAndText),
          new UIPropertyMetadata(null));

        /// <summary>
        /// The change callback copies each new value straight into currentTextBox, which in turn
        /// raises TextChanged and runs the range check there.
        /// </summary>
        public static DependencyProperty CurrentValueTextProperty = DependencyProperty.Register(
     "CurrentValueText",
     typeof(string),
     typeof(RadioButtonLedAndText),
     new FrameworkPropertyMetadata("0", new PropertyChangedCallback(OnTextValueChanged)));

        #endregion

        public SolidColorBrush LedColor1Value { get { return (SolidColorBrush)GetValue(LedColor1Property); } 
            set { SetValue(LedColor1Property, value); OnPropertyChanged("LedColor1Value"); } }

        public SolidColorBrush LedColor2Value { get { return (SolidColorBrush)GetValue(LedColor2Property); }
            set { SetValue(LedColor2Property, value); OnPropertyChanged("LedColor2Value"); } }

        public bool IsRadioChecked { get { return (bool)GetValue(IsRadioCheckedProperty); } 
            set { SetValue(IsRadioCheckedProperty, value); OnPropertyChanged("IsRadioChecked"); } }

        public int MinRange { get { return (int)GetValue(MinRangeProperty); } 
            set { SetValue(MinRangeProperty, value); OnPropertyChanged("MinRange"); } }

        public int MaxRange { get { return (int)GetValue(MaxRangeProperty); } 
            set { SetValue(MaxRangeProperty, value); OnPropertyChanged("MaxRange");  } }

        public string CurrentValueText {
            get { 
                return (string)GetValue(CurrentValueTextProperty); 
            }
            // Only assignments through this wrapper pass this check; bindings and SetValue write
            // the dependency property directly, so range enforcement for those paths happens in
            // currentTextBox_TextChanged. Example: with range 1..10, assigning "12" stores "10".
            set {
                //有效验证
                SetValue(CurrentValueTextProperty, IsValidValue((string)value) ? value : MaxRange.ToString()); OnPropertyChanged("CurrentValueText");
            } }

        public string LedPositionText { get { return (string)GetValue(LedPositionTextProperty); } 
            set { SetValue(LedPositionTextProperty, value); OnPropertyChanged("LedPositionText"); } }

        public ICommand SaveLedCurrentCommand
        {
            get { return (ICommand)GetValue(SaveLedCurrentCommandProperty); }
            set { SetValue(SaveLedCurrentCommandProperty, value); }
        }

        public ICommand SaveLedPositionCommand
        {
            get { return (ICommand)GetValue(SaveLedPositionCommandProperty); }
            set { SetValue(SaveLedPositionCommandProperty, value); }
        }

        public bool EnableSaveButton { get { return (bool)GetValue(EnableSaveButtonProperty); } 
            set { SetValue(EnableSaveButtonProperty, value); OnPropertyChanged("EnableSaveButton");  } }
        /// <summary>
        /// Raised by the CLR setters in addition to WPF's own dependency-property notifications,
        /// for listeners that use INotifyPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        public RadioButtonLedAndText()
        {
            InitializeComponent();

            // Two-way, so text the user types is written back into CurrentValueText.
            currentTextBox.SetBinding(TextBox.TextProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath("CurrentValueText"),
                Mode = BindingMode.TwoWay
            });
            ledCircle1.SetBinding(Ellipse.FillProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath("LedColor1Value"),
                Mode = BindingMode.TwoWay
            });
            ledCircle2.SetBinding(Ellipse.FillProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath("LedColor2Value"),
                Mode = BindingMode.TwoWay
            });
            rdButton.SetBinding(RadioButton.IsCheckedProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath("IsRadioChecked"),
                Mode = BindingMode.TwoWay
            });
            // One-way because a TextBlock never edits its text; the position label only displays
            // LedPositionText.
            textBlockPosition.SetBinding(TextBlock.TextProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath("LedPositionText"),
                Mode = BindingMode.OneWay
            });
            //绑定按钮enable
            Binding bindingEnable = new Binding
            {
                Source = this,
                Path = new PropertyPath("EnableSaveButton"),
                Mode = BindingMode.TwoWay,
            };
            // A single Binding instance is applied to both buttons, so they are always enabled or
            // disabled together by EnableSaveButton.
            buttonSaveCurrent.SetBinding(Button.IsEnabledProperty, bindingEnable);
            buttonSavePosition.SetBinding(Button.IsEnabledProperty, bindingEnable);
        }
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Accepts only whole numbers within the inclusive range. Empty text fails int.TryParse and
        /// so counts as invalid whenever the bounds differ.
        /// </summary>
        private bool IsValidValue(string value)
        {
            int min = MinRange;
            int max = MaxRange;

            //没有范围验证
            if (min == max) return true;

            //int value
            if (int.TryParse(value, out int i))
            {
                // Inclusive bounds: with MinRange 5 and MaxRange 20, both "5" and "20" pass, while
                // "4" and "21" do not.
                return i >= min && i <= max;
            }//string o float
            else
            {
                // Reached for empty text, non-numeric text, and numbers too large for an int.
                return false;
            }
        }

        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Uses d as the owning control, because the callback is registered only on this type's
        /// CurrentValueText property.
        /// </summary>
        private static void OnTextValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadioButtonLedAndText userControl = d as RadioButtonLedAndText;

            string inputValue = (string)e.NewValue;

            // Writes to the text box directly as well as through the binding; the resulting
            // TextChanged validates the new value.
            userControl.currentTextBox.Text = inputValue;

        }

        /// <summary>
        /// Mirrors OnTextValueChanged for the position label, writing the new value into
        /// textBlockPosition.
        /// </summary>
        private static void OnLedPositionTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadioButtonLedAndText userControl = d as RadioButtonLedAndText;

            string inputValue = (string)e.NewValue;

            userControl.textBlockPosition.Text = inputValue;

        }


        //输入过滤

        private void currentTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //只允许输入0~9
            Regex regex = new Regex("[^0-9]+");
            // The pattern matches any run of non-digit characters, so marking the event handled
            // drops such input (letters, '-', '.') before it enters the box.
            e.Handled = regex.IsMatch(e.Text);
            
        }

        /// <summary>
        /// Runs after every edit, including those made in code, so it is the final range check on
        /// the box's content.
        /// </summary>
        private void currentTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox? tb = sender as TextBox;

            string input = tb.Text;
            if (IsValidValue(input))
            {
                return;
            }
            else
            {
                // Replaces out-of-range text with the upper bound. For example, with range 0..100,
                // typing "150" or clearing the box changes the text to "100". That assignment
                // raises TextChanged again, and the value then passes the check as long as
                // MaxRange is within the range.
                tb.Text = MaxRange.ToString();
            }
        }
    }
}
