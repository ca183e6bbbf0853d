/*
 * Adds only a static constructor that sets ProfilesIcon as the default style key, so WPF resolves
 * that type's template.
 */
using System.ComponentModel;
using System.Windows;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    [Browsable(true)]
    public class ProfilesIcon : MainStrokeBrushControl
    {
        static ProfilesIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProfilesIcon), new FrameworkPropertyMetadata(typeof(ProfilesIcon)));
        }
    }
}
