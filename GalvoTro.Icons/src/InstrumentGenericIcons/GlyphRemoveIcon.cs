/*
 * A MainStroke-based icon that adds a Stretch property defaulting to Uniform. Rendering is left to
 * the theme style keyed by GlyphRemoveIcon through the default style key override.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
	[Browsable(true)]
	public class GlyphRemoveIcon : MainStrokeBrushControl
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

		static GlyphRemoveIcon()
		{
			// Owned by GlyphRemoveIcon, so setting it here has no effect on another class's
			// Stretch property.
			StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(GlyphRemoveIcon), new PropertyMetadata(Stretch.Uniform));
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GlyphRemoveIcon), new FrameworkPropertyMetadata(typeof(GlyphRemoveIcon)));
		}
	}
}
