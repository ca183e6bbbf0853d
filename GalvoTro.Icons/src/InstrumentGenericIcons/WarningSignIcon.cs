/*
 * Icon control with one brush setting, SignBackground, that defaults to IndianRed.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace GalvoTro.Icons.InstrumentGenericIcons;

[Browsable(true)]
public class WarningSignIcon : MainStrokeBrushControl
{
    public WarningSignIcon()
    {
    }

    static WarningSignIcon()
    {
        // WarningSignIcon is the owner, so this property is independent of WarningBioIcon's
        // same-named property and its yellow default.
        SignBackgroundProperty = DependencyProperty.Register("SignBackground", typeof(Brush), typeof(WarningSignIcon),
            new PropertyMetadata(new SolidColorBrush(Colors.IndianRed)));
        // Makes the theme style keyed by this type apply instead of the base class's.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(WarningSignIcon),
            new FrameworkPropertyMetadata(typeof(WarningSignIcon)));
    }

    public static readonly DependencyProperty SignBackgroundProperty;

    [Category("Custom")]
    [Browsable(true)]
    public Brush SignBackground
    {
        get => (Brush)GetValue(SignBackgroundProperty);
        set => SetValue(SignBackgroundProperty, value);
    }
}
