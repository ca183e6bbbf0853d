/*
 * Icon control with two brush settings, BioHazardBrush defaulting to black and SignBackground to
 * yellow, both registered in the static constructor.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace GalvoTro.Icons.InstrumentGenericIcons;

[Browsable(true)]
public class WarningBioIcon : MainStrokeBrushControl
{
    public WarningBioIcon()
    {
    }


    static WarningBioIcon()
    {
        BioHazardBrushProperty = DependencyProperty.Register("BioHazardBrush", typeof(Brush), typeof(WarningBioIcon),
            new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        // WarningBioIcon is the owner, so this property is separate from WarningSignIcon's
        // SignBackground, whose default is IndianRed.
        SignBackgroundProperty = DependencyProperty.Register("SignBackground", typeof(Brush), typeof(WarningBioIcon),
            new PropertyMetadata(new SolidColorBrush(Colors.Yellow)));

        // Makes the theme style keyed by this type apply instead of the base class's.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(WarningBioIcon),
            new FrameworkPropertyMetadata(typeof(WarningBioIcon)));
    }

    /// <summary>
    /// These are assigned only in the static constructor, which runs before any instance, so the
    /// accessors below find them registered.
    /// </summary>
    public static readonly DependencyProperty BioHazardBrushProperty;
    public static readonly DependencyProperty SignBackgroundProperty;

    [Category("Custom")]
    [Browsable(true)]
    public Brush BioHazardBrush
    {
        get => (Brush)GetValue(BioHazardBrushProperty);
        set => SetValue(BioHazardBrushProperty, value);
    }

    [Category("Custom")]
    [Browsable(true)]
    public Brush SignBackground
    {
        get => (Brush)GetValue(SignBackgroundProperty);
        set => SetValue(SignBackgroundProperty, value);
    }
}
