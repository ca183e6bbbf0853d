/*
 * Declares AlternativeLiquidWaste, a MainStrokeBrushControl subclass that carries metadata
 * attributes and registers a default style key for its own type.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using GalvoTro.Icons.Descriptors;
using GalvoTro.Icons.InstrumentGenericIcons;

namespace GalvoTro.Icons.AlternativeResourceIcons
{
    /// <summary>
    /// The attribute arguments name Control.BorderBrush and Control.Background through nameof, so
    /// renaming those properties would be caught at compile time.
    /// </summary>
    [Browsable(true)]
    [PertinentProperties(new[] {
        nameof(Control.BorderBrush),
        nameof(Control.Background)
    })]
    [SolidBrushDemo(nameof(Control.BorderBrush), "#FFFFFFFF")]
    public class AlternativeLiquidWaste : MainStrokeBrushControl
    {
        static AlternativeLiquidWaste()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeLiquidWaste), new FrameworkPropertyMetadata(typeof(AlternativeLiquidWaste)));
        }

        public AlternativeLiquidWaste() : base()
        {
        }
    }
}
