/*
 * Declares no members beyond a static constructor that overrides DefaultStyleKey to
 * MissingResourcesIcon, so WPF looks up a style for this type.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    [Browsable(true)]
    public class MissingResourcesIcon : MainStrokeBrushControl
    {
        static MissingResourcesIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MissingResourcesIcon), new FrameworkPropertyMetadata(typeof(MissingResourcesIcon)));
        }
    }
}
