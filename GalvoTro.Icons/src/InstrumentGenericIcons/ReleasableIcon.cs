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
    ///     <MyNamespace:ReleasableIcon/>
    ///
    /// </summary>
    [Browsable(true)]
    public class ReleasableIcon : MainStrokeBrushControl
    {
        /// <summary>
        /// Defaults to Uniform so the icon scales to its box without distortion unless a caller
        /// picks another stretch mode.
        /// </summary>
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(ReleasableIcon), new PropertyMetadata(Stretch.Uniform));

        /// <summary>
        /// Points the default style key at this type so WPF looks up the theme style keyed on
        /// ReleasableIcon rather than the base control's style; without it the icon has no template
        /// of its own.
        /// </summary>
        static ReleasableIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ReleasableIcon), new FrameworkPropertyMetadata(typeof(ReleasableIcon)));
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
