/*
 * Defines AlternativeWeeklyMaintenance, a WPF control on MainStrokeBrushControl that adds only
 * attributes and a default style keyed to its own type.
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
    public class AlternativeWeeklyMaintenance : MainStrokeBrushControl
    {
        static AlternativeWeeklyMaintenance()
        {
            // Static constructors run once before first use, so every instance looks up its
            // default style by the AlternativeWeeklyMaintenance type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeWeeklyMaintenance), new FrameworkPropertyMetadata(typeof(AlternativeWeeklyMaintenance)));
        }

        public AlternativeWeeklyMaintenance() : base()
        {
        }
    }
}
