/*
 * AlternativeDiluentRack subclasses MainStrokeBrushControl and adds no properties or logic, only
 * attributes and its own default style key.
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
    public class AlternativeDiluentRack : MainStrokeBrushControl
    {
        static AlternativeDiluentRack()
        {
            // Passing its own type as the default value of DefaultStyleKey lets a style keyed by
            // AlternativeDiluentRack replace the inherited one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeDiluentRack), new FrameworkPropertyMetadata(typeof(AlternativeDiluentRack)));
        }

        public AlternativeDiluentRack() : base()
        {
        }
    }
}
