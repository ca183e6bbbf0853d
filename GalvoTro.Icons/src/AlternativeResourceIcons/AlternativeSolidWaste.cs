/*
 * AlternativeSolidWaste is a MainStrokeBrushControl subclass with no members of its own besides
 * attributes and a static default style registration.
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
    public class AlternativeSolidWaste : MainStrokeBrushControl
    {
        static AlternativeSolidWaste()
        {
            // The metadata default is this class's Type, which WPF matches against style keys to
            // find the default style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeSolidWaste), new FrameworkPropertyMetadata(typeof(AlternativeSolidWaste)));
        }

        public AlternativeSolidWaste() : base()
        {
        }
    }
}
