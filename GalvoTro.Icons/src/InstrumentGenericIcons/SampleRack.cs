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
    ///     <MyNamespace:SampleRack/>
    ///
    /// </summary>
    [Browsable(true)]
    public class SampleRack : MainStrokeBrushControl
    {
        /// <summary>
        /// Uniform by default so the rack drawing keeps its proportions.
        /// </summary>
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(SampleRack), new PropertyMetadata(Stretch.Uniform));
        /// <summary>
        /// Index defaults to 1 and is not validated, so zero or negative values pass through to
        /// whatever the template shows.
        /// </summary>
        public static readonly DependencyProperty IndexProperty = DependencyProperty.Register("Index", typeof(int), typeof(SampleRack), new PropertyMetadata(1));

        /// <summary>
        /// Without this override the rack would fall back to the base control's style and never get
        /// its own template.
        /// </summary>
        static SampleRack()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SampleRack), new FrameworkPropertyMetadata(typeof(SampleRack)));
        }

        [Category("Custom")]
        public Stretch Stretch
        {
            get => (Stretch)GetValue(StretchProperty);
            set => SetValue(StretchProperty, value);
        }

        [Category("Custom")]
        public int Index
        {
            get => (int)GetValue(IndexProperty);
            set => SetValue(IndexProperty, value);
        }
    }
}
