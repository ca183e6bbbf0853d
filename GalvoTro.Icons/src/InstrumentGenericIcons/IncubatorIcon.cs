/*
 * Registers IncubatorIcon as its own default style key so WPF resolves a template for this type
 * instead of its base class.
 */
using System.Windows;
using System.ComponentModel;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    [Browsable(true)]
    public class IncubatorIcon : MainStrokeBrushControl
    {
        static IncubatorIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IncubatorIcon), new FrameworkPropertyMetadata(typeof(IncubatorIcon)));
        }
    }
}
