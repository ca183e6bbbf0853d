/*
 * Defines AlternativeReagent, which extends MainStrokeBrushControl only with attributes and with a
 * default style lookup keyed to its own type.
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
    public class AlternativeReagent : MainStrokeBrushControl
    {
        static AlternativeReagent()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeReagent), new FrameworkPropertyMetadata(typeof(AlternativeReagent)));
        }

        // Chaining to base() is the whole constructor; the control has no fields to initialise and
        // relies on its base class and its style.
        public AlternativeReagent() : base()
        {
        }
    }
}
