/*
 * A MainStrokeBrushControl subclass whose static constructor keys its default style to
 * OverrideIcon, so its own template applies.
 */
using System.Windows;
using System.ComponentModel;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    [Browsable(true)]
    public class OverrideIcon : MainStrokeBrushControl
    {
        static OverrideIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OverrideIcon), new FrameworkPropertyMetadata(typeof(OverrideIcon)));
        }
    }
}
