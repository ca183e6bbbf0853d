/*
 * Declares AlternativeTransportArm, a MainStrokeBrushControl subclass whose behaviour is inherited
 * and whose appearance comes from a style keyed to its type.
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
    public class AlternativeTransportArm : MainStrokeBrushControl
    {
        static AlternativeTransportArm()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeTransportArm), new FrameworkPropertyMetadata(typeof(AlternativeTransportArm)));
        }

        // The parameterless public constructor lets XAML create the control; it adds nothing to
        // the base constructor.
        public AlternativeTransportArm() : base()
        {
        }
    }
}
