/*
 * Declares AlternativeDeconSolution, an icon control built on MainStrokeBrushControl plus
 * attributes and a type-specific default style key.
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
    /// Browsable(true) keeps the class visible in property browsers; the custom attributes list
    /// BorderBrush and Background and pair BorderBrush with an opaque white ARGB value.
    /// </summary>
    [Browsable(true)]
    [PertinentProperties(new[] {
        nameof(Control.BorderBrush),
        nameof(Control.Background)
    })]
    [SolidBrushDemo(nameof(Control.BorderBrush), "#FFFFFFFF")]
    public class AlternativeDeconSolution : MainStrokeBrushControl
    {
        static AlternativeDeconSolution()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeDeconSolution), new FrameworkPropertyMetadata(typeof(AlternativeDeconSolution)));
        }

        public AlternativeDeconSolution() : base()
        {
        }
    }
}
