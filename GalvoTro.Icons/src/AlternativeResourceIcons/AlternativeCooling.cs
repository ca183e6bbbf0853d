/*
 * AlternativeCooling is a WPF control deriving from MainStrokeBrushControl; it contributes only
 * class attributes and a static default-style registration.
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
    public class AlternativeCooling : MainStrokeBrushControl
    {
        static AlternativeCooling()
        {
            // The static constructor runs once before first use, so every instance looks up its
            // default style by the AlternativeCooling type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeCooling), new FrameworkPropertyMetadata(typeof(AlternativeCooling)));
        }

        public AlternativeCooling() : base()
        {
        }
    }
}
