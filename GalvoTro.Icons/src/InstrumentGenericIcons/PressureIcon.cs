/*
 * Keys the default style to PressureIcon in a static constructor, so WPF applies a template
 * specific to this type.
 */
using System.Windows;
using System.ComponentModel;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    [Browsable(true)]
    public class PressureIcon : MainStrokeBrushControl
    {
        static PressureIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PressureIcon), new FrameworkPropertyMetadata(typeof(PressureIcon)));
        }
    }
}
