/*
 * AlternativeRepeatTests derives from MainStrokeBrushControl and declares only the Browsable and
 * SolidBrushDemo attributes plus its style key override.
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
    [SolidBrushDemo(nameof(Control.BorderBrush), "#FFFFFFFF")]
    public class AlternativeRepeatTests : MainStrokeBrushControl
    {
        static AlternativeRepeatTests()
        {
            // Keying DefaultStyleKey to this type makes WPF apply a style that targets
            // AlternativeRepeatTests rather than the base class style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeRepeatTests), new FrameworkPropertyMetadata(typeof(AlternativeRepeatTests)));
        }

        public AlternativeRepeatTests() : base()
        {
        }
    }
}
