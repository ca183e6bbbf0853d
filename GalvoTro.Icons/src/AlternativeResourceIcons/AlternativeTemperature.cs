/*
 * AlternativeTemperature derives from MainStrokeBrushControl and carries only the Browsable
 * attribute, with no PertinentProperties or SolidBrushDemo attribute.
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
    public class AlternativeTemperature : MainStrokeBrushControl
    {
        static AlternativeTemperature()
        {
            // The override keys the default style lookup to this type, so a style that targets
            // AlternativeTemperature is the one applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeTemperature), new FrameworkPropertyMetadata(typeof(AlternativeTemperature)));
        }

        public AlternativeTemperature() : base()
        {
        }
    }
}
