/*
 * A sign icon on the MainStroke base with one extra brush, SignBackground, which defaults to
 * IndianRed. How the brush is drawn is set by the theme style keyed by this type, which the static
 * constructor selects.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
	[Browsable(true)]
	public class ForbiddenSignIcon : MainStrokeBrushControl
	{
		public static readonly DependencyProperty SignBackgroundProperty;

		[Category("Custom")]
		[Browsable(true)]
		public Brush SignBackground
		{
			get
			{
				return (Brush)GetValue(SignBackgroundProperty);
			}
			set
			{
				SetValue(SignBackgroundProperty, value);
			}
		}

		static ForbiddenSignIcon()
		{
			// This single default brush is shared by every ForbiddenSignIcon that leaves
			// SignBackground unset.
			SignBackgroundProperty = DependencyProperty.Register("SignBackground", typeof(Brush), typeof(ForbiddenSignIcon), new PropertyMetadata(new SolidColorBrush(Colors.IndianRed)));
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ForbiddenSignIcon), new FrameworkPropertyMetadata(typeof(ForbiddenSignIcon)));
		}
	}
}
