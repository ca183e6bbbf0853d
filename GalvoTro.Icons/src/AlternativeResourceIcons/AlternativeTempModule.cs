/*
 * AlternativeTempModule extends MainStrokeBrushControl without adding state, only attributes and a
 * static override of the default style key.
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
    public class AlternativeTempModule : MainStrokeBrushControl
    {
        static AlternativeTempModule()
        {
            // Each subclass here sets its own key, and leaving this out would give
            // AlternativeTempModule the base class's default style without any error.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeTempModule), new FrameworkPropertyMetadata(typeof(AlternativeTempModule)));
        }

        public AlternativeTempModule() : base()
        {
        }
    }
}
