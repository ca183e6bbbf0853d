/*
 * Backs a user control drawn as an LED from a fill ellipse, a border ellipse and a shadow ellipse
 * named in its markup. Each dependency property has a change callback that updates the matching
 * visibility, brush, stroke or margin on those elements. A property therefore affects the drawing
 * only once it is set to a value different from its registered default; until then the markup's
 * own values show. The private default fields are read only by the CLR getters, as fallbacks when
 * GetValue yields null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ServiceSoftware.Resources.Helpers
{
    public partial class LedLight : UserControl
    {
        public static readonly DependencyProperty ShowLightProperty =
           DependencyProperty.Register("ShowLight", typeof(bool), typeof(LedLight),
               new PropertyMetadata(false, OnShowLightPropertyChanged));
        public bool ShowLight
        {
            get { return (bool)GetValue(ShowLightProperty); }
            set { SetValue(ShowLightProperty, value); }
        }
        private static void OnShowLightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LedLight myUserControl)
            {
                // Hidden rather than Collapsed keeps the ellipse's layout space, so the control
                // does not resize when the light toggles.
                myUserControl.LedEllipse.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private Color _defaultFillColor = Colors.Green;
        public static readonly DependencyProperty FillColorProperty =
            DependencyProperty.Register("FillColor", typeof(Color), typeof(LedLight),
                new PropertyMetadata(default(Color), OnFillColorPropertyChanged));
        public Color FillColor
        {
            get
            {
                var value = GetValue(FillColorProperty);
                return value != null ? (Color)value : _defaultFillColor;
            }
            set { SetValue(FillColorProperty, value); }
        }
        private static void OnFillColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LedLight myUserControl)
            {
                // A value that is not a Color leaves the current fill in place.
                if (e.NewValue is not Color brush) return;
                // The gradient starts at the chosen color in the middle, and the Azure stop sits
                // at offset 2, beyond the rim at offset 1. The rim therefore shows the color
                // blended halfway to Azure rather than pure Azure.
                var newBrush = new RadialGradientBrush
                {
                    GradientOrigin = new Point(0.5, 0.5),
                    Center = new Point(0.5, 0.5),
                };
                newBrush.GradientStops.Add(new GradientStop { Color = brush });
                newBrush.GradientStops.Add(new GradientStop { Color = Colors.Azure, Offset = 2 });
                myUserControl.LedEllipse.Fill = newBrush;
            }
        }

        private double _defaultLedBorderThickness = 10;
        private Color _defaultLedBorderColor = Colors.Black;
        public static readonly DependencyProperty LedBorderColorProperty =
            DependencyProperty.Register("LedBorderColor", typeof(Color), typeof(LedLight),
                new PropertyMetadata(default(Color), OnLedBorderColorChanged));
        public Color LedBorderColor
        {
            get
            {
                var value = GetValue(LedBorderColorProperty);
                return value != null ? (Color)value : _defaultLedBorderColor;
            }
            set { SetValue(LedBorderColorProperty, value); }
        }
        private static void OnLedBorderColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LedLight myUserControl)
            {
                // A value that is not a Color removes the stroke by setting it to null.
                myUserControl.LedEllipseBorder.Stroke = e.NewValue is Color borderColor ? new SolidColorBrush(borderColor) : null;
            }
        }

        public static readonly DependencyProperty LedBorderThicknessProperty =
            DependencyProperty.Register("LedBorderThickness", typeof(double), typeof(LedLight),
                new PropertyMetadata(0.0, OnLedBorderThicknessChanged));
        public double LedBorderThickness
        {
            get
            {
                var value = GetValue(LedBorderThicknessProperty);
                return value != null ? (double)value : _defaultLedBorderThickness;
            }
            set { SetValue(LedBorderThicknessProperty, value); }
        }
        private static void OnLedBorderThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LedLight myUserControl)
            {
                // StrokeThickness is in device-independent units; a value that is not a double
                // sets 0, which hides the border.
                myUserControl.LedEllipseBorder.StrokeThickness = e.NewValue is double borderThickness ? borderThickness : 0;
            }
        }

        private Color _defaultLedBorderShadowColor = Colors.Gray;
        public static readonly DependencyProperty LedBorderShadowColorProperty =
            DependencyProperty.Register("LedBorderShadowColor", typeof(Color), typeof(LedLight),
                new PropertyMetadata(default(Color), OnLedBorderShadowColorChanged));
        public Color LedBorderShadowColor
        {
            get
            {
                var value = GetValue(LedBorderShadowColorProperty);
                return value != null ? (Color)value : _defaultLedBorderShadowColor;
            }
            set { SetValue(LedBorderShadowColorProperty, value); }
        }
        private static void OnLedBorderShadowColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LedLight myUserControl)
            {
                // A value that is not a Color clears the shadow fill.
                myUserControl.LedEllipseShadow.Fill = e.NewValue is Color shadowColor ? new SolidColorBrush(shadowColor) : null;
            }
        }

        private double _defaultLedBorderShadowThickness = 5;
        public static readonly DependencyProperty LedBorderShadowThicknessProperty =
            DependencyProperty.Register("LedBorderShadowThickness", typeof(double), typeof(LedLight),
                new PropertyMetadata(0.0, OnLedBorderShadowThicknessChanged));
        public double LedBorderShadowThickness
        {
            get
            {
                var value = GetValue(LedBorderShadowThicknessProperty);
                return value != null ? (double)value : _defaultLedBorderShadowThickness;
            }
            set { SetValue(LedBorderShadowThicknessProperty, value); }
        }
        private static void OnLedBorderShadowThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LedLight myUserControl)
            {
                // Negative right and bottom margins let the shadow ellipse extend past its cell to
                // the right and downward. A thickness of 5 gives Thickness(0, 0, -5, -5), a shadow
                // reaching five units beyond its cell on those two sides.
                myUserControl.LedEllipseShadow.Margin = e.NewValue is double shadowTHickness
                    ? new Thickness(0, 0, -shadowTHickness, -shadowTHickness)
                    : new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// InitializeComponent creates the named ellipses that every change callback writes to.
        /// </summary>
        public LedLight()
        {
            InitializeComponent();
        }
    }
}
