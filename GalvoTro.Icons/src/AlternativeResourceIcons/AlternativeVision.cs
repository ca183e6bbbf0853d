/*
 * AlternativeVision is a thin subclass of MainStrokeBrushControl that adds attributes and a static
 * default style key registration and nothing else.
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
    public class AlternativeVision : MainStrokeBrushControl
    {
        static AlternativeVision()
        {
            // Registering its own type as DefaultStyleKey stops WPF from reusing the base
            // control's default style for this icon.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeVision), new FrameworkPropertyMetadata(typeof(AlternativeVision)));
        }

        public AlternativeVision() : base()
        {
        }
    }
}
