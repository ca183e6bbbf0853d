/*
 * Declares AlternativeSystemLiquid, a WPF control built on MainStrokeBrushControl whose only
 * additions are class attributes and its default style key.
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
    /// SolidBrushDemo pairs BorderBrush with "#FFFFFFFF", an ARGB string for opaque white, while
    /// PertinentProperties lists BorderBrush and Background.
    /// </summary>
    [Browsable(true)]
    [PertinentProperties(new[] {
        nameof(Control.BorderBrush),
        nameof(Control.Background)
    })]
    [SolidBrushDemo(nameof(Control.BorderBrush), "#FFFFFFFF")]
    public class AlternativeSystemLiquid : MainStrokeBrushControl
    {
        static AlternativeSystemLiquid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeSystemLiquid), new FrameworkPropertyMetadata(typeof(AlternativeSystemLiquid)));
        }

        public AlternativeSystemLiquid() : base()
        {
        }
    }
}
