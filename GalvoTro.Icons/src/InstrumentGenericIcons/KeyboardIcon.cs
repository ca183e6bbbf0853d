/*
 * Derives from MainStrokeBrushControl and adds nothing except keying its default style to
 * KeyboardIcon, which gives it a separate template.
 */
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    [Browsable(true)]
    public class KeyboardIcon : MainStrokeBrushControl
    {
        static KeyboardIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(KeyboardIcon), new FrameworkPropertyMetadata(typeof(KeyboardIcon)));
        }
    }
}
