/*
 * Icon control adding a Stretch setting that defaults to Uniform.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace GalvoTro.Icons.InstrumentGenericIcons;

[Browsable(true)]
public class UnSelectAllIcon : MainStrokeBrushControl
{
    public UnSelectAllIcon()
    {
    }

    static UnSelectAllIcon()
    {
        // UnSelectAllIcon is the owner, so this Stretch is its own property apart from any
        // same-named one; registering the name again for this owner would throw.
        StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(UnSelectAllIcon),
            new PropertyMetadata(Stretch.Uniform));

        // Makes the theme style keyed by this type apply instead of the base class's.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(UnSelectAllIcon),
            new FrameworkPropertyMetadata(typeof(UnSelectAllIcon)));
    }

    public static readonly DependencyProperty StretchProperty;

    [Category("Custom")]
    [Browsable(true)]
    public Stretch Stretch
    {
        get => (Stretch)GetValue(StretchProperty);
        set => SetValue(StretchProperty, value);
    }
}
