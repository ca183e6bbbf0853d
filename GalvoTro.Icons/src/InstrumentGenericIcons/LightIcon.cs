/*
 * A MainStroke-based icon with a single on/off flag, IsOn, defaulting to false. The class adds no
 * reaction to the flag, so the style selected in the static constructor decides what changes when
 * it flips.
 */
using System.ComponentModel;
using System.Windows;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
	[Browsable(true)]
	public class LightIcon : MainStrokeBrushControl
	{
		public static readonly DependencyProperty IsOnProperty;

		[Category("Custom")]
		[Browsable(true)]
		public bool IsOn
		{
			get
			{
				return (bool)GetValue(IsOnProperty);
			}
			set
			{
				SetValue(IsOnProperty, value);
			}
		}

		static LightIcon()
		{
			IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(LightIcon), new PropertyMetadata(false));
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LightIcon), new FrameworkPropertyMetadata(typeof(LightIcon)));
		}
	}
}
