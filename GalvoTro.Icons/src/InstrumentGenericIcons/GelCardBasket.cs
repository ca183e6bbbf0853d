/*
 * Overrides the default style key so WPF looks up a GelCardBasket style rather than the base
 * MainStrokeBrushControl one.
 */
using System.Windows;
using System.ComponentModel;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    [Browsable(true)]
    public class GelCardBasket : MainStrokeBrushControl
    {
        static GelCardBasket()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GelCardBasket), new FrameworkPropertyMetadata(typeof(GelCardBasket)));
        }
    }
}
