/*
 * A MainStrokeBrushControl subclass whose static constructor keys its default style to GelCard, so
 * its own theme template applies.
 */
using System.Windows;
using System.ComponentModel;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    [Browsable(true)]
    public class GelCard : MainStrokeBrushControl
    {
        static GelCard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GelCard), new FrameworkPropertyMetadata(typeof(GelCard)));
        }
    }
}
