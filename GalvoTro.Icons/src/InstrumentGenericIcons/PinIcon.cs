/*
 * A MainStroke-based pin icon whose one added property, Pinned, defaults to true. The class only
 * stores the flag, and the theme style keyed by PinIcon decides how each state looks.
 */
using System.ComponentModel;
using System.Windows;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
	[Browsable(true)]
	public class PinIcon : MainStrokeBrushControl
	{
		public static readonly DependencyProperty PinnedProperty;

		[Category("Custom")]
		[Browsable(true)]
		public bool Pinned
		{
			get
			{
				return (bool)GetValue(PinnedProperty);
			}
			set
			{
				SetValue(PinnedProperty, value);
			}
		}

		static PinIcon()
		{
			PinnedProperty = DependencyProperty.Register("Pinned", typeof(bool), typeof(PinIcon), new PropertyMetadata(true));
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PinIcon), new FrameworkPropertyMetadata(typeof(PinIcon)));
		}
	}
}
