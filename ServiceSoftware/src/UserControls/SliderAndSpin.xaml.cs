/*
 * Combines a slider and a text box into one numeric input whose dependency properties (value,
 * range, labels, step sizes, tick spacing) are bound onto the inner slider in the constructor and
 * also pushed to it by property-changed callbacks. Text typed into the box is parsed with the
 * current culture, rounded and clamped by PrepareValue, snapped to the tick grid by SnapToNearest,
 * shown through DoubleToString and then written to the slider. Slider changes come back through
 * slider_ValueChanged, which reformats the text, writes Value and raises ValueSSChanged. While a
 * mouse button is held it defers to slider_MouseLeftButtonUp, so a drag reports one change on
 * release, and _slideroldvalue carries the last reported value between those two handlers.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace ServiceSoftware.UserControls
{
    /// <summary>
    /// Lógica de interacción para SliderAndSpin.xaml
    /// </summary>
    public partial class SliderAndSpin : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Decimal places used for values below 1 when rounding and formatting, and for every value
        /// when snapping is off; values of 1 or more are displayed as whole numbers.
        /// </summary>
        private int _numdecimalsintextbox;
        private string _title = string.Empty;
        /// <summary>
        /// When true, values snap to the TickFrequency grid counted from MinRange; when false they
        /// are only rounded to NumDecimalsInTextBox places.
        /// </summary>
        private bool _fetchCursorPosition = true; // Fetch cursor positions by default

        private bool _blockcontrols;
        private double _widthtextbox;

        // to determine the old and new value, the slider changed event works only
        // adding no mouse click to avoid to issue event twice
        private double _slideroldvalue; 
        /// <summary>
        /// Last raw slider value seen by either slider handler, while _slideroldvalue above holds
        /// the last value reported through ValueSSChanged and becomes the old value of a mouse-up
        /// report.
        /// </summary>
        private double _slidernewvalue;

        // Event CAMBIO SLIDER HANDLER +
        public delegate void ValueSSChangedEventHandler(double newvalue, double oldvalue);
        /// <summary>
        /// Raised with the prepared new value first and an old value second; after keyboard or code
        /// changes the old value is the slider's previous raw value, after a mouse release it is
        /// the last reported value.
        /// </summary>
        public event ValueSSChangedEventHandler ValueSSChanged;
        // Trigger del evento por cambio debido al slider
        public void OnValueSSChanged(double newvalue, double oldvalue)
        {
            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a NullReferenceException.
            var handler = ValueSSChanged;
            if (handler != null)
            {
                handler(newvalue, oldvalue);
            }
        }
        // Event CAMBIO SLIDER HANDLER -

        // Event CAMBIO PROPIEDADES HANDLER +
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called by the public dependency-property wrapper setters only; values set by bindings or
        /// XAML go straight to the dependency property and raise nothing here.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        // Event CAMBIO PROPIEDADES HANDLER -

        #region Propiedades +
        /// <summary>
        /// Control ON/OFF
        /// </summary>
        public bool BlockControls
        {
            get { return _blockcontrols; }
            // Locking disables the slider but only makes the text box read-only, so its text can
            // still be selected and copied.
            set
            {
                _blockcontrols = value;
                slider.IsEnabled = !_blockcontrols;
                ValueTextBox.IsReadOnly = _blockcontrols;
            }
        }
        public double WidthTextBox
        {
            get { return _widthtextbox; }
            set
            {
                _widthtextbox = value;
                ValueTextBox.Width = value;
            }
        }
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                TitleTextBlock.Text = value;
            }
        }
        /// <summary>
        /// Get or Set the number of decimals in TextBox
        /// </summary>
        public int NumDecimalsInTextBox
        {
            get { return _numdecimalsintextbox; }
            // Changing this does not reformat the text already shown; it affects only the next
            // rounding or formatting.
            set { _numdecimalsintextbox = value; }
        }
        /// <summary>
        /// Get or Set the value of Fetch Cursor Position
        /// </summary>
        public bool FetchCursorPosition
        {
            get { return _fetchCursorPosition; }
            set { _fetchCursorPosition = value; }
        }     
        #endregion

        #region Methods +

        /// <summary>
        /// Prepare the value de present ore exit, depending by its range
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private double PrepareValue(double value)
        {
            double d;
            // Values of 1 or more lose their fraction, smaller ones (negatives included) keep
            // NumDecimalsInTextBox places, and the result is then clamped; with 2 decimals 12.6
            // becomes 13 and 0.456 becomes 0.46. Math.Round rounds halves to even here, so 2.5
            // gives 2.
            if (value >= 1)
            {
                d = Math.Round(value, 0);
            }
            else
            {
                d = Math.Round(value, _numdecimalsintextbox);
            }
            d = LimitValue(d);

            return d;
        }
        /// <summary>
        /// Check if the value is valid dependiendo del rango
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsValidValue(double value)
        {
            // Inclusive on both ends, so MinRange and MaxRange themselves pass.
            if (((value >= this.MinRange) && (value <= this.MaxRange)) == true)
            {
                return true;
            }
            else
            { return false; }
        }

        /// <summary>
        /// Ckeck if the value in the TextBox is valid and clean non numeric vaalues
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsValidValue(ref string value)
        {
            double number;
            // TryParse uses the current culture, the same culture later used by double.Parse and
            // DoubleToString; non-numeric text returns false and leaves the caller's string
            // untouched.
            if (double.TryParse(value, out number) == true) // check if numeric
            {
                number = PrepareValue(number);
                // The caller's string is replaced with the rounded, clamped number, so callers
                // parse that rather than what was typed; out-of-range numbers are pulled to the
                // nearest bound instead of rejected, e.g. with range 0 to 100, "250" becomes "100"
                // and returns true.
                value = number.ToString();
                return IsValidValue(number);
            }
            else
            { return false; }
                  
        }
        /// <summary>
        /// Limit the values extrem max and min
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private double LimitValue(double value)
        {
            double normval = value;

            // If MinRange exceeds MaxRange the lower-bound check runs last, so MinRange wins.
            if (normval > MaxRange)
            {
                normval = MaxRange;
            }
            if (normval < MinRange)
            {
                normval = MinRange;
            }
            return normval;
        }

        private void ChangeSliderValue(double newvalue)
        {
            // The slider's two-way binding from the constructor carries this value on to Value.
            slider.Value = SnapToNearest(newvalue);
        }
        private double SnapToNearest(double number)
        {
            // With snapping off the number is only rounded, e.g. 3.14159 with 2 decimals gives
            // 3.14, and here values of 1 or more keep their decimals too.
            if (!_fetchCursorPosition)
            {
                return Math.Round(number, NumDecimalsInTextBox);
            }

            double tickFrequency = TickFrequency;
            double minRange = MinRange;
            // The grid is counted from MinRange, so with MinRange 2 and tick 5 the points are 2,
            // 7, 12 and so on.
            double adjustedNumber = number - minRange; 

            if (tickFrequency > 0)
            {
                // The index is rounded, not floored, so it is already the nearest grid point and
                // the comparison mostly settles ties: with MinRange 0 and tick 5, 12 gives index 2
                // and returns 10, 13 gives index 3 and returns 15, and 12.5 gives index 2 (halves
                // round to even), ties at 2.5 either way and returns 15.
                double lowerBound = Math.Round(adjustedNumber / tickFrequency); 
                double upperBound = lowerBound + 1;

                lowerBound = lowerBound * tickFrequency + minRange; 
                upperBound = upperBound * tickFrequency + minRange;

                if (Math.Abs(number - lowerBound) < Math.Abs(number - upperBound)) //example: if the number entered is 12 the closest one is 10
                {
                    return lowerBound; //return the closest value which is 10
                }
                else
                {
                    return upperBound; //return the closest value which is 15
                }
            }

            // A TickFrequency of zero (the default) or less leaves the number as given; this
            // method does not clamp to the range.
            return number;
        }


        #endregion

        #region Constructor +
        public SliderAndSpin()
        {
            // Must run before the bindings below, which target the slider and text blocks it
            // creates.
            InitializeComponent();
            
            // Registered on the whole control with handledEventsToo set to true, so releases still
            // arrive after elements such as the slider's thumb mark the event handled; a
            // left-button release anywhere inside the control, including the text box, therefore
            // runs slider_MouseLeftButtonUp.
            AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(slider_MouseLeftButtonUp), true);
            // Each binding uses this control as its source. When the slider moves, the binding
            // writes the Value dependency property directly and skips the Value setter, so those
            // writes are neither snapped nor announced through PropertyChanged.
            var mas = new Binding("Value") { Mode = BindingMode.TwoWay, Source = this };
            slider.SetBinding(RangeBase.ValueProperty, mas); // valor slider
            var mal = new Binding("MaxLabel") { Mode = BindingMode.TwoWay, Source = this };
            this.MaxLabelTextBlock.SetBinding(TextBlock.TextProperty, mal); // max label
            var mil = new Binding("MinLabel") { Mode = BindingMode.TwoWay, Source = this };
            this.MinLabelTextBlock.SetBinding(TextBlock.TextProperty, mil); // min label

            // The range callbacks also assign the slider's Maximum and Minimum directly, so the
            // slider follows these values by both routes.
            var marng = new Binding("MaxRange") { Mode = BindingMode.TwoWay, Source = this };
            slider.SetBinding(RangeBase.MaximumProperty, marng); // rango maximo
            var minrng = new Binding("MinRange") { Mode = BindingMode.TwoWay, Source = this };
            slider.SetBinding(RangeBase.MinimumProperty, minrng); // rango minimo

            var baint = new Binding("BigInterval") { Mode = BindingMode.TwoWay, Source = this };
            slider.SetBinding(RangeBase.LargeChangeProperty, baint); // interval en grande
            var saint = new Binding("SmallInterval") { Mode = BindingMode.TwoWay, Source = this };
            slider.SetBinding(RangeBase.SmallChangeProperty, saint); // interval pequeño

            var tckfrq = new Binding("TickFrequency") { Mode = BindingMode.TwoWay, Source = this };
            // The same TickFrequency also sets the snapping grid used by SnapToNearest.
            slider.SetBinding(Slider.TickFrequencyProperty, tckfrq); // interval pequeño, thicks , en slider
        }
        #endregion

        #region Dependency Properties Registry

        /// <summary>
        /// Defaults are the label texts "100" and "0", a range of 0 to 100, Value 50, and zero for
        /// both intervals and the tick spacing, which leaves snapping inactive until TickFrequency
        /// is set.
        /// </summary>
        public static DependencyProperty MaxLabelProperty =
            DependencyProperty.Register("MaxLabel", typeof(String), typeof(SliderAndSpin),
            new FrameworkPropertyMetadata("100", new PropertyChangedCallback(OnMaxLabelChanged)));

        public static void OnMaxLabelChanged(DependencyObject dob, DependencyPropertyChangedEventArgs args)
        {
            // The registration names SliderAndSpin as owner, so the callback only runs for
            // instances of this control and the cast does not yield null.
            SliderAndSpin obj = dob as SliderAndSpin;

            obj.MaxLabelTextBlock.Text = (string)args.NewValue;
        }

        /// <summary>
        /// MaximumLabel
        /// </summary>
        public string MaxLabel
        {
            get
            {
                return (string)(GetValue(MaxLabelProperty));
            }

            set
            {
                SetValue(MaxLabelProperty, value);
                OnPropertyChanged("MaxLabel");
            }
        }

        public static DependencyProperty MinLabelProperty =
            DependencyProperty.Register("MinLabel", typeof(String), typeof(SliderAndSpin),
            new FrameworkPropertyMetadata("0", new PropertyChangedCallback(OnMinLabelChanged)));

        public static void OnMinLabelChanged(DependencyObject dob, DependencyPropertyChangedEventArgs args)
        {
            SliderAndSpin obj = dob as SliderAndSpin;

            obj.MinLabelTextBlock.Text = (string)args.NewValue;
        }

        /// <summary>
        /// MinimumLabel
        /// </summary>
        public string MinLabel
        {
            get
            {
                return (string)(GetValue(MinLabelProperty));
            }

            set
            {
                SetValue(MinLabelProperty, value);
                OnPropertyChanged("MinLabel");
            }
        }

        public static DependencyProperty MaxRangeProperty =
            DependencyProperty.Register("MaxRange", typeof(Double), typeof(SliderAndSpin),
            new FrameworkPropertyMetadata(100.0, new PropertyChangedCallback(OnMaxRangeChanged)));

        public static void OnMaxRangeChanged(DependencyObject dob, DependencyPropertyChangedEventArgs args)
        {
            SliderAndSpin obj = dob as SliderAndSpin;

            obj.slider.Maximum = (Double)args.NewValue;
        }

        /// <summary>
        /// MaximumRange
        /// </summary>
        public Double MaxRange
        {
            get
            {
                return (Double)(GetValue(MaxRangeProperty));
            }

            set
            {
                SetValue(MaxRangeProperty, (Double)value);
                OnPropertyChanged("MaxRange");
            }
        }

        public static DependencyProperty MinRangeProperty =
            DependencyProperty.Register("MinRange", typeof(Double), typeof(SliderAndSpin),
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnMinRangeChanged)));
        public static void OnMinRangeChanged(DependencyObject dob, DependencyPropertyChangedEventArgs args)
        {
            SliderAndSpin obj = dob as SliderAndSpin;

            obj.slider.Minimum = (Double)args.NewValue;
        }

        /// <summary>
        /// MinimumRange
        /// </summary>
        public Double MinRange
        {
            get
            {
                return (Double)(GetValue(MinRangeProperty));
            }

            set
            {
                SetValue(MinRangeProperty, (Double)value);
                OnPropertyChanged("MinRange");
            }
        }

        public static DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(Double), typeof(SliderAndSpin),
            new FrameworkPropertyMetadata(50.0, new PropertyChangedCallback(OnValueChanged)));
        public static void OnValueChanged(DependencyObject dob, DependencyPropertyChangedEventArgs args)
        {
        
        }

        /// <summary>
        /// Value
        /// </summary>
        public Double Value
        {
            get
            {
                return (Double)(GetValue(ValueProperty));
            }

            set
            {
                // Only assignments through this setter are snapped; OnPropertyChanged fires even
                // when the stored value did not change.
                SetValue(ValueProperty, SnapToNearest(value));
                OnPropertyChanged("Value");
            }
        }

        public static DependencyProperty BigIntervalProperty =
            DependencyProperty.Register("BigInterval", typeof(Double), typeof(SliderAndSpin),
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnBigIntervalChanged)));
        public static void OnBigIntervalChanged(DependencyObject dob, DependencyPropertyChangedEventArgs args)
        {
            SliderAndSpin obj = dob as SliderAndSpin;

            obj.slider.LargeChange = (Double)args.NewValue;
        }

        /// <summary>
        /// BigInterval
        /// </summary>
        public Double BigInterval
        {
            get
            {
                return (Double)(GetValue(BigIntervalProperty));
            }

            set
            {
                SetValue(BigIntervalProperty, (Double)value);
                OnPropertyChanged("BigInterval");
            }
        }

        public static DependencyProperty SmallIntervalProperty =
            DependencyProperty.Register("SmallInterval", typeof(Double), typeof(SliderAndSpin),
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnSmallIntervalChanged)));
        public static void OnSmallIntervalChanged(DependencyObject dob, DependencyPropertyChangedEventArgs args)
        {
            SliderAndSpin obj = dob as SliderAndSpin;

            obj.slider.SmallChange = (Double)args.NewValue;

        }

        /// <summary>
        /// SmallInterval
        /// </summary>
        public Double SmallInterval
        {
            get
            {
                return (Double)(GetValue(SmallIntervalProperty));
            }

            set
            {
                SetValue(SmallIntervalProperty, (Double)value);
                OnPropertyChanged("SmallInterval");   
            }
        }

        public static DependencyProperty TickFrequencyProperty =
DependencyProperty.Register("TickFrequency", typeof(Double), typeof(SliderAndSpin),
new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnTickFrequencyChanged)));
        public static void OnTickFrequencyChanged(DependencyObject dob, DependencyPropertyChangedEventArgs args)
        {
            SliderAndSpin obj = dob as SliderAndSpin;

            obj.slider.TickFrequency = (Double)args.NewValue;

        }

        /// <summary>
        /// TickFrequency
        /// </summary>
        public Double TickFrequency
        {
            get
            {
                return (Double)(GetValue(TickFrequencyProperty));
            }

            set
            {
                SetValue(TickFrequencyProperty, (Double)value);
                OnPropertyChanged("TickFrequency");
            }
        }

        #endregion

        #region Events +

        /// <summary>
        /// Runs for every slider change, including keyboard steps and writes through the Value
        /// binding. While any mouse button is held it only records the new value, so a drag
        /// reports nothing until slider_MouseLeftButtonUp. Assigning Value below can move the
        /// slider through the binding, which runs this handler again before the outer call raises
        /// ValueSSChanged.
        /// </summary>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Recorded even when the rest of the work is deferred below.
            _slidernewvalue = e.NewValue;

            // only not raise the event if the NO mouse was clicked
            if (Mouse.LeftButton == MouseButtonState.Pressed || Mouse.RightButton== MouseButtonState.Pressed ||  Mouse.MiddleButton == MouseButtonState.Pressed)
            {
                // With a button held, the text box and Value are left as they were and no event is
                // raised until a later call gets past this check.
                return;
            }

            // dval is rounded and clamped but not snapped; snapping happens only when it is
            // written to Value below.
            double dval = PrepareValue(e.NewValue);
            string strold = ValueTextBox.Text;
            string strdval = string.Empty;

            // check if the number orgiginal is valid
            if (this.IsValidValue(ref strold) == true)
            {
                // IsValidValue has already rewritten strold to the prepared number, and
                // re-rounding and formatting put both sides of the comparison in the same display
                // form, so a box showing "12.0" and a new value of 12 both give "12"; invalid text
                // leaves strdval empty, which forces the rewrite.
                double old = Math.Round(double.Parse(strold, Thread.CurrentThread.CurrentCulture), _numdecimalsintextbox);
                strdval = DoubleToString(old, this._numdecimalsintextbox); // formtateado correctamente
            }

            string strsval = DoubleToString(dval, this._numdecimalsintextbox);
            if (strdval != strsval)
            {
                // Writing only on a difference leaves the text box alone when it already shows
                // this value.
                ValueTextBox.Text = strsval;
            }
            // Cambia el tick
            if (Math.Abs(this.Value - dval) > Single.Epsilon) // se ha cambiado?
            { this.Value = dval; }

            // THROW EVENT
            _slideroldvalue = dval;
            // Value was written through its setter above, so it holds the snapped dval, which can
            // differ from the dval reported here; the Single.Epsilon check fires on practically
            // any difference. e.OldValue is the slider's previous raw value, not the last reported
            // one.
            OnValueSSChanged(dval, e.OldValue);
        }

        private void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            string strnumber = tb.Text;
            // Invalid or non-numeric text is left as typed and nothing else happens; valid text is
            // clamped and rounded by IsValidValue, rounded again, snapped, shown formatted and
            // pushed to the slider.
            if (this.IsValidValue(ref strnumber) == true)
            {
                double number = SnapToNearest(Math.Round(double.Parse(strnumber, Thread.CurrentThread.CurrentCulture), _numdecimalsintextbox));
                tb.Text = DoubleToString(number, this._numdecimalsintextbox);
                // If focus left through a mouse click, the button may still be down, so
                // slider_ValueChanged defers its report; an unchanged slider value raises no
                // change at all.
                slider.Value = number;
            }
        }

        private string DoubleToString(double d, int numdecimals)
        {
            // Builds a composite format: "{0:0}" for values of 1 or more, otherwise "{0:0"
            // followed by a point and numdecimals zeros, so 0.456 with 2 decimals uses "{0:0.00}"
            // and gives "0.46" while 12.6 gives "13". The point depends on the field being above
            // zero while the zero count comes from the parameter; every caller in this class
            // passes the field.
            StringBuilder sb = new StringBuilder("{0:0");
            if (d >= 1)
            {
                sb.Append("}");
            }
            else
            {
                sb.Append((_numdecimalsintextbox > 0) ? "." : string.Empty);
                sb.Append(new String('0', numdecimals));
                sb.Append("}");
            }

            // Formatting with the current culture gives the same decimal separator that the
            // parsing steps expect.
            return (string.Format(Thread.CurrentThread.CurrentCulture, sb.ToString(), d));
        }

        private void ValueTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Enter commits here; otherwise the text is committed when the box loses focus.
            if (e.Key == Key.Enter)
            {
                TextBox tb = sender as TextBox;
                string strnumber = tb.Text;
                if (this.IsValidValue(ref strnumber) == true)
                {
                    double number = SnapToNearest(Math.Round(double.Parse(strnumber, Thread.CurrentThread.CurrentCulture), _numdecimalsintextbox));
                    tb.Text = DoubleToString(number, this._numdecimalsintextbox);
                    slider.Value = number;
                }
            }
        }

        /// <summary>
        /// Its EventArgs parameter lets the constructor wrap it in a MouseButtonEventHandler
        /// through delegate parameter contravariance.
        /// </summary>
        public void slider_MouseLeftButtonUp(object sender, EventArgs e)
        {
            // The old value is the last reported one, so a whole drag is reported as a single
            // change from where the previous report left the slider.
            double oldvalue = _slideroldvalue;
            _slidernewvalue = slider.Value;

            // only not raise the event if the NO mouse was clicked
            if (Mouse.LeftButton == MouseButtonState.Pressed || Mouse.RightButton == MouseButtonState.Pressed || Mouse.MiddleButton == MouseButtonState.Pressed)
            {
                // The left button is already up during this event, so only a held right or middle
                // button stops the report here.
                return;
            }

            double dval = PrepareValue(_slidernewvalue);
            string strold = ValueTextBox.Text;
            string strdval = string.Empty;

            // check if the number orgiginal is valid
            if (this.IsValidValue(ref strold) == true)
            {
                double old = Math.Round(double.Parse(strold, Thread.CurrentThread.CurrentCulture), _numdecimalsintextbox);
                strdval = DoubleToString(old, this._numdecimalsintextbox); // formtateado correctamente
            }

            string strsval = DoubleToString(dval, this._numdecimalsintextbox);
            if (strdval != strsval)
            {
                ValueTextBox.Text = strsval;
            }
            // Cambia el tick
            if (Math.Abs(this.Value - dval) > Single.Epsilon) // se ha cambiado?
            { this.Value = dval; }

            // THROW EVENT
            _slideroldvalue = dval;
            // Because this runs on every left release inside the control, a click that moves
            // nothing can still raise ValueSSChanged with the new value equal to the old one.
            OnValueSSChanged(dval, oldvalue);
        }
        #endregion
    }
}
