using System.ComponentModel;
using System.Windows;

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
    ///     <MyNamespace:ServiceConnectionIcon/>
    ///
    /// </summary>
    [Browsable(true)]
    public class ServiceConnectionIcon : MainStrokeBrushControl
    {
        /// <summary>
        /// False by default, so the icon shows the disconnected state until a caller sets it; the
        /// template decides how each state looks.
        /// </summary>
        public static readonly DependencyProperty IsConnectedProperty = DependencyProperty.Register("IsConnected", typeof(bool), typeof(ServiceConnectionIcon), new PropertyMetadata(false));

        /// <summary>
        /// Makes WPF resolve the default style keyed on ServiceConnectionIcon; removing it drops
        /// the icon's own template.
        /// </summary>
        static ServiceConnectionIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ServiceConnectionIcon), new FrameworkPropertyMetadata(typeof(ServiceConnectionIcon)));
        }

        [Category("Custom")]
        [Browsable(true)]
        public bool IsConnected
        {
            get => (bool)GetValue(IsConnectedProperty);
            set => SetValue(IsConnectedProperty, value);
        }
    }
}
