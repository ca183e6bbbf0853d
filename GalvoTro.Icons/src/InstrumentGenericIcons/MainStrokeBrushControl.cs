/*
 * Base class for the icon controls here. It supplies a MainStroke brush that defaults to white,
 * plus a per-instance list of dependency properties that starts with MainStrokeProperty.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
	[Browsable(false)]
	public class MainStrokeBrushControl : Control
	{
		/// <summary>
		/// Initialized inline as a static field, so it exists before any derived class's static
		/// constructor registers its own properties.
		/// </summary>
		public static readonly DependencyProperty MainStrokeProperty = DependencyProperty.Register("MainStroke", typeof(Brush), typeof(MainStrokeBrushControl), new PropertyMetadata(new SolidColorBrush(Colors.White)));
		[Category("Custom")]
		[Browsable(true)]
		public Brush MainStroke
		{
			get
			{
				return (Brush)GetValue(MainStrokeProperty);
			}
			set
			{
				SetValue(MainStrokeProperty, value);
			}
		}

		/// <summary>
		/// Each instance gets its own new list. The property has no setter, but the list it returns
		/// can still be added to or cleared.
		/// </summary>
		public List<DependencyProperty> HelpOverride
		{
			get;
		} = new List<DependencyProperty>()
{
MainStrokeProperty
};
	}
}
