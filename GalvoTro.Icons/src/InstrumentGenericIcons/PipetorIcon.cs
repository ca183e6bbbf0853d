/*
 * Overrides the default style key to PipetorIcon so WPF finds this type's template instead of its
 * base class's.
 */
using System.Windows;
using System.ComponentModel;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    [Browsable(true)]
    public class PipetorIcon : MainStrokeBrushControl
    {
        static PipetorIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PipetorIcon), new FrameworkPropertyMetadata(typeof(PipetorIcon)));
        }
    }
}
