using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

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
    ///     <MyNamespace:SearchBarcodeIcon/>
    ///
    /// </summary>
    [Browsable(true)]
    public class SearchBarcodeIcon : MainStrokeBrushControl
    {
        /// <summary>
        /// Uniform by default so the barcode search glyph scales without being squashed.
        /// </summary>
        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Stretch), typeof(SearchBarcodeIcon), new PropertyMetadata(Stretch.Uniform));

        /// <summary>
        /// Makes WPF resolve the default style keyed on SearchBarcodeIcon; removing it drops the
        /// icon's own template.
        /// </summary>
        static SearchBarcodeIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchBarcodeIcon), new FrameworkPropertyMetadata(typeof(SearchBarcodeIcon)));
        }

        [Category("Custom")]
        [Browsable(true)]
        public Stretch Stretch
        {
            get => (Stretch)GetValue(StretchProperty);
            set => SetValue(StretchProperty, value);
        }
    }
}
