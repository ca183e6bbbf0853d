/*
 * An icon control on the MainStroke base that adds only a Stretch setting, defaulting to Uniform,
 * for its template to use. The static constructor makes WPF apply the theme style keyed by this
 * type.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
	[Browsable(true)]
	public class ExternalLiquidWasteIcon : MainStrokeBrushControl
	{
		public static readonly DependencyProperty StretchProperty;

		[Category("Custom")]
		[Browsable(true)]
		public Stretch Stretch
		{
			get
			{
				return (Stretch)GetValue(StretchProperty);
			}
			set
			{
				SetValue(StretchProperty, value);
			}
		}

		static ExternalLiquidWasteIcon()
		{
			// Registered with this class as its owner, so it is a separate property from the
			// Stretch that GlyphRemoveIcon registers.
			StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(ExternalLiquidWasteIcon), new PropertyMetadata(Stretch.Uniform));
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ExternalLiquidWasteIcon), new FrameworkPropertyMetadata(typeof(ExternalLiquidWasteIcon)));
		}
	}
}
