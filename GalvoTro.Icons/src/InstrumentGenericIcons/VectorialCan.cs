/*
 * Icon control for a can, with settings for the cap brush, liquid brush, liquid level, empty-part
 * brush, an optional icon and whether liquid shows. The static constructor registers all six
 * properties, and the language runs it before the first instance or static member use, so the
 * getters and setters can rely on these fields being set.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace GalvoTro.Icons.InstrumentGenericIcons;

[Browsable(true)]
public class VectorialCan : MainStrokeBrushControl
{
    public static readonly DependencyProperty CapColorProperty;
    public static readonly DependencyProperty IconProperty;
    public static readonly DependencyProperty LiquidBrushProperty;
    public static readonly DependencyProperty LiquidLevelProperty;
    public static readonly DependencyProperty EmptyPartBrushProperty;
    public static readonly DependencyProperty ShowLiquidProperty;

    /// <summary>
    /// Defaults to true; unlike the other Custom settings it has no explicit Browsable attribute.
    /// </summary>
    [Category("Custom")]
    public bool ShowLiquid
    {
        get => (bool)GetValue(ShowLiquidProperty);
        set => SetValue(ShowLiquidProperty, value);
    }


    static VectorialCan()
    {
        // Each default brush registered here is one object shared by every instance that does not
        // set its own value.
        CapColorProperty = DependencyProperty.Register("CapColor", typeof(Brush), typeof(VectorialCan),
            new PropertyMetadata(new SolidColorBrush(Colors.Blue)));

        // Typed as object with a null default, so any value, including a UI element, can be
        // assigned.
        IconProperty = DependencyProperty.Register("Icon", typeof(object), typeof(VectorialCan),
            new PropertyMetadata(null));

        LiquidBrushProperty = DependencyProperty.Register("LiquidBrush", typeof(Brush), typeof(VectorialCan),
            new PropertyMetadata(new SolidColorBrush(Colors.White)));

        LiquidLevelProperty =
            DependencyProperty.Register("LiquidLevel", typeof(CanLiquidLevel), typeof(VectorialCan),
                new PropertyMetadata(CanLiquidLevel.Normal));


        EmptyPartBrushProperty = DependencyProperty.Register("EmptyPartBrush", typeof(Brush), typeof(VectorialCan),
            new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        ShowLiquidProperty = DependencyProperty.Register("ShowLiquid", typeof(bool), typeof(VectorialCan),
            new PropertyMetadata(true));

        // Makes the default style lookup find the theme style keyed by VectorialCan instead of the
        // base class's.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(VectorialCan),
            new FrameworkPropertyMetadata(typeof(VectorialCan)));
    }

    public VectorialCan()
    {
    }

    [Category("Custom")]
    [Browsable(true)]
    public Brush CapColor
    {
        get => (Brush)GetValue(CapColorProperty);
        set => SetValue(CapColorProperty, value);
    }

    /// <summary>
    /// Has no Category attribute, so it is not grouped with the Custom settings.
    /// </summary>
    public object Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }


    [Category("Custom")]
    [Browsable(true)]
    public Brush LiquidBrush
    {
        get => (Brush)GetValue(LiquidBrushProperty);
        set => SetValue(LiquidBrushProperty, value);
    }


    [Category("Custom")]
    [Browsable(true)]
    public CanLiquidLevel LiquidLevel
    {
        get => (CanLiquidLevel)GetValue(LiquidLevelProperty);
        set => SetValue(LiquidLevelProperty, value);
    }

    [Category("Custom")]
    [Browsable(true)]
    public Brush EmptyPartBrush
    {
        get => (Brush)GetValue(EmptyPartBrushProperty);
        set => SetValue(EmptyPartBrushProperty, value);
    }
}
