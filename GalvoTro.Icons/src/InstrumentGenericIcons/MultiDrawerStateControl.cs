/*
 * A MainStroke-based control holding drawer display state: whether an exclamation mark and an
 * arrow are shown, which drawer is open, and the opacity used for shaded drawers. None of the
 * properties has a change callback, so the class only stores values. The template found through
 * the style key override in the static constructor turns them into visuals.
 */
using System.Windows;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
	public class MultiDrawerStateControl : MainStrokeBrushControl
	{
		/// <summary>
		/// Typed as Visibility rather than bool, so it can be bound straight to an element's
		/// Visibility without a converter. It defaults to Collapsed.
		/// </summary>
		public static readonly DependencyProperty ExlamationVisibilityProperty;
		public Visibility ExlamationVisibility
		{
			get
			{
				return (Visibility)GetValue(ExlamationVisibilityProperty);
			}
			set
			{
				SetValue(ExlamationVisibilityProperty, value);
			}
		}

		public static readonly DependencyProperty ArrowVisibilityProperty;
		public Visibility ArrowVisibility
		{
			get
			{
				return (Visibility)GetValue(ArrowVisibilityProperty);
			}
			set
			{
				SetValue(ArrowVisibilityProperty, value);
			}
		}

		/// <summary>
		/// Defaults to OpenDrawerPosition.None. No code here reacts when it changes.
		/// </summary>
		public static readonly DependencyProperty DrawerPositionProperty;
		public OpenDrawerPosition DrawerPosition
		{
			get
			{
				return (OpenDrawerPosition)GetValue(DrawerPositionProperty);
			}
			set
			{
				SetValue(DrawerPositionProperty, value);
			}
		}


		public static readonly DependencyProperty ShadedDrawerOpacityProperty;
		public double ShadedDrawerOpacity
		{
			get
			{
				return (double)GetValue(ShadedDrawerOpacityProperty);
			}
			set
			{
				SetValue(ShadedDrawerOpacityProperty, value);
			}
		}
		static MultiDrawerStateControl()
		{
			ExlamationVisibilityProperty = DependencyProperty.Register("ExlamationVisibility", typeof(Visibility), typeof(MultiDrawerStateControl), new PropertyMetadata(Visibility.Collapsed));
			ArrowVisibilityProperty = DependencyProperty.Register("ArrowVisibility", typeof(Visibility), typeof(MultiDrawerStateControl), new PropertyMetadata(Visibility.Collapsed));
			DrawerPositionProperty = DependencyProperty.Register("DrawerPosition", typeof(OpenDrawerPosition), typeof(MultiDrawerStateControl), new PropertyMetadata(OpenDrawerPosition.None));
			// The default must match the registered type, double. 0.4 is a double literal, while a
			// literal such as 0 would be an int and make registration fail. No range check is
			// applied, so values outside 0 to 1 are stored as given.
			ShadedDrawerOpacityProperty = DependencyProperty.Register("ShadedDrawerOpacity", typeof(double), typeof(MultiDrawerStateControl), new PropertyMetadata(0.4));
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiDrawerStateControl), new FrameworkPropertyMetadata(typeof(MultiDrawerStateControl)));
		}
	}
}
