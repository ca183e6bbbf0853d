/*
 * Adds only a static constructor that keys the default style to HourGlassIcon, so WPF applies that
 * type's theme template.
 */
using System.ComponentModel;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    [Browsable(true)]
    public class HourGlassIcon : MainStrokeBrushControl
    {
        static HourGlassIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HourGlassIcon), new System.Windows.FrameworkPropertyMetadata(typeof(HourGlassIcon)));
        }
    }
}
