using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    /// <summary>
    /// Follow steps 1a or 1b and then 2 to use this custom control in a XAML file.
    ///
    /// Step 1a) Using this custom control in a XAML file that exists in the current project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:GalvoTro.Icons.InstrumentGenericIcons"
    ///
    ///
    /// Step 1b) Using this custom control in a XAML file that exists in a different project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:GalvoTro.Icons.InstrumentGenericIcons;assembly=GalvoTro.Icons"
    ///
    /// You will also need to add a project reference from the project where the XAML file lives
    /// to this project and Rebuild to avoid compilation errors:
    ///
    ///     Right click on the target project in the Solution Explorer and
    ///     "Add Reference"->"Projects"->[Browse to and select this project]
    ///
    ///
    /// Step 2)
    /// Go ahead and use your control in the XAML file.
    ///
    ///     <MyNamespace:ResourceStateHeader/>
    ///
    /// </summary>
    [Browsable(true)]
    public class ResourceStateHeader : MainStrokeBrushControl
    {
        /// <summary>
        /// The error, valid and warning brushes are only stored here and have no effect on their
        /// own; the control template decides which of them is drawn.
        /// </summary>
        public static readonly DependencyProperty ErrorBrushProperty = DependencyProperty.Register("ErrorBrush", typeof(Brush), typeof(ResourceStateHeader), new PropertyMetadata(new SolidColorBrush(Colors.Red)));

        /// <summary>
        /// Green is the default brush for the valid state; it is shared by every instance that does
        /// not set its own brush.
        /// </summary>
        public static readonly DependencyProperty ValidBrushProperty = DependencyProperty.Register("ValidBrush", typeof(Brush), typeof(ResourceStateHeader), new PropertyMetadata(new SolidColorBrush(Colors.Green)));

        public static readonly DependencyProperty WarningBrushProperty = DependencyProperty.Register("WarningBrush", typeof(Brush), typeof(ResourceStateHeader), new PropertyMetadata(new SolidColorBrush(Colors.Orange)));

        /// <summary>
        /// Defaults to Uniform so the header keeps its aspect ratio when resized.
        /// </summary>
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(ResourceStateHeader), new PropertyMetadata(Stretch.Uniform));

        /// <summary>
        /// Registers ResourceStateHeader as its own default style key so the theme template for
        /// this type is used instead of the base control's.
        /// </summary>
        static ResourceStateHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResourceStateHeader), new FrameworkPropertyMetadata(typeof(ResourceStateHeader)));
        }

        [Category("Custom")]
        public Stretch Stretch
        {
            get => (Stretch)GetValue(StretchProperty);
            set => SetValue(StretchProperty, value);
        }

        [Category("Appearence")]
        public Brush ErrorBrush
        {
            get => (Brush)GetValue(ErrorBrushProperty);
            set => SetValue(ErrorBrushProperty, value);
        }

        [Category("Appearence")]
        public Brush ValidBrush
        {
            get => (Brush)GetValue(ValidBrushProperty);
            set => SetValue(ValidBrushProperty, value);
        }

        [Category("Appearence")]
        public Brush WarningBrush
        {
            get => (Brush)GetValue(WarningBrushProperty);
            set => SetValue(WarningBrushProperty, value);
        }
    }
}
