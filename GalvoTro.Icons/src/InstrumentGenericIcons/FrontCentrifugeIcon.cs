/*
 * Adds no members to CentrifugeIcon; its static constructor registers FrontCentrifugeIcon as the
 * default style key so WPF picks its own template.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    [Browsable(true)]
    public class FrontCentrifugeIcon : CentrifugeIcon
    {
        static FrontCentrifugeIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FrontCentrifugeIcon), new FrameworkPropertyMetadata(typeof(FrontCentrifugeIcon)));
        }
    }
}
