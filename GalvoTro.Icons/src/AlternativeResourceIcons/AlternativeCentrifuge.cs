/*
 * Defines AlternativeCentrifuge, a MainStrokeBrushControl subclass whose only additions are class
 * attributes and a default style key for its own type.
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
    public class AlternativeCentrifuge : MainStrokeBrushControl
    {
        static AlternativeCentrifuge()
        {
            // Without this override WPF would apply the base class's default style; keying it to
            // this type selects a style that targets AlternativeCentrifuge.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeCentrifuge), new FrameworkPropertyMetadata(typeof(AlternativeCentrifuge)));
        }

        public AlternativeCentrifuge() : base()
        {
        }
    }
}
