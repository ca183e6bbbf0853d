/*
 * AlternativePipetor is a WPF control that reuses MainStrokeBrushControl unchanged apart from its
 * attributes and its default style key.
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
    public class AlternativePipetor : MainStrokeBrushControl
    {
        static AlternativePipetor()
        {
            // OverrideMetadata sits in the static constructor because dependency property metadata
            // has to be overridden once per type, before any instance exists.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativePipetor), new FrameworkPropertyMetadata(typeof(AlternativePipetor)));
        }

        public AlternativePipetor() : base()
        {
        }
    }
}
