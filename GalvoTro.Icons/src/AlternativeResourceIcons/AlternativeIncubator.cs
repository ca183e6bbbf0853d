/*
 * AlternativeIncubator derives from MainStrokeBrushControl without new members; its class
 * attributes and static constructor are its only additions.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using GalvoTro.Icons.Descriptors;
using GalvoTro.Icons.InstrumentGenericIcons;

namespace GalvoTro.Icons.AlternativeResourceIcons
{
    [Browsable(true)]
    [PertinentProperties(new[] {
        nameof(Control.BorderBrush),
        nameof(Control.Background)
    })]
    [SolidBrushDemo(nameof(Control.BorderBrush), "#FFFFFFFF")]
    public class AlternativeIncubator : MainStrokeBrushControl
    {
        static AlternativeIncubator()
        {
            // If this line is removed, instances fall back to the base type's default style,
            // because WPF resolves default styles through DefaultStyleKey.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeIncubator), new FrameworkPropertyMetadata(typeof(AlternativeIncubator)));
        }

        public AlternativeIncubator() : base()
        {
        }
    }
}
