/*
 * Derives directly from Control and sets IMFPanel as its default style key, so all its appearance
 * comes from a theme style.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    [Browsable(true)]
    public class IMFPanel : Control
    {
        static IMFPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IMFPanel), new FrameworkPropertyMetadata(typeof(IMFPanel)));
        }
    }
}
