using System.Windows;
using System.ComponentModel;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    /// <summary>
    /// Centrifuge icon; FrontCentrifugeIcon derives from it and keys its own front-view template.
    /// </summary>
    [Browsable(true)]
    public class CentrifugeIcon : MainStrokeBrushControl
    {
        static CentrifugeIcon()
        {
            // Keys the default style to CentrifugeIcon so its own template is picked.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CentrifugeIcon), new FrameworkPropertyMetadata(typeof(CentrifugeIcon)));
        }
    }
}
