/*
 * Adds only a default style key override so WPF resolves a MultiSortIcon template rather than the
 * MainStrokeBrushControl one.
 */
using System.ComponentModel;
using System.Windows;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    [Browsable(true)]
    public class MultiSortIcon : MainStrokeBrushControl
    {
        static MultiSortIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiSortIcon), new FrameworkPropertyMetadata(typeof(MultiSortIcon)));
        }
    }
}
