/*
 * Keys the default style to MicrophoneIcon so WPF selects this type's own template over the base
 * class one.
 */
using System.Windows;
using System.Windows.Controls;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    public class MicrophoneIcon : MainStrokeBrushControl
    {
        static MicrophoneIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MicrophoneIcon), new FrameworkPropertyMetadata(typeof(MicrophoneIcon)));
        }
    }
}
