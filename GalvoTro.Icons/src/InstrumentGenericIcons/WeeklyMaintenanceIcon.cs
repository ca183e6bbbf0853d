/*
 * Icon control adding a Stretch setting that defaults to Uniform.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace GalvoTro.Icons.InstrumentGenericIcons;

[Browsable(true)]
public class WeeklyMaintenanceIcon : MainStrokeBrushControl
{
    public WeeklyMaintenanceIcon()
    {
    }

    static WeeklyMaintenanceIcon()
    {
        // WeeklyMaintenanceIcon is the owner, so this property shares no values or metadata with
        // UnSelectAllIcon's Stretch.
        StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(WeeklyMaintenanceIcon),
            new PropertyMetadata(Stretch.Uniform));
        // Makes the theme style keyed by this type apply instead of the base class's.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(WeeklyMaintenanceIcon),
            new FrameworkPropertyMetadata(typeof(WeeklyMaintenanceIcon)));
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
