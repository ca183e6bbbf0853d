/*
 * Icon control whose own setting is DisabledBrush, which the static constructor registers before
 * any instance exists.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace GalvoTro.Icons.InstrumentGenericIcons;

[Browsable(true)]
public class TriangleIndicator : MainStrokeBrushControl
{
    public TriangleIndicator()
    {
    }

    static TriangleIndicator()
    {
        // The default is one brush object shared by every instance that leaves DisabledBrush
        // unset.
        DisabledBrushProperty = DependencyProperty.Register("DisabledBrush", typeof(Brush), typeof(TriangleIndicator),
            new PropertyMetadata(new SolidColorBrush(Colors.LightSlateGray)));

        // Makes the default style lookup find the theme style keyed by TriangleIndicator instead
        // of the base class's.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TriangleIndicator),
            new FrameworkPropertyMetadata(typeof(TriangleIndicator)));
    }

    public static readonly DependencyProperty DisabledBrushProperty;

    [Category("Custom")]
    [Browsable(true)]
    public Brush DisabledBrush
    {
        get => (Brush)GetValue(DisabledBrushProperty);
        set => SetValue(DisabledBrushProperty, value);
    }
}
