/*
 * Holds an expected and an actual state for a can (connection, liquid level and type) as
 * dependency properties, and derives two flags, DiffLevel and DiffType, from them. Change
 * callbacks on the four level and type properties go through static helpers that compare the
 * expected value with the actual one and write the result back to the matching flag. The
 * connection pair and the two brushes have no logic here and are only stored for the control's
 * template. The static constructor points the default style lookup at this type so that template
 * can be found.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
	[Browsable(false)]
	public class ExpectedActualCan : Control
	{
		public static readonly DependencyProperty ActualConnectionProperty;

		public static readonly DependencyProperty ActualLevelProperty;

		public static readonly DependencyProperty ActualTypeProperty;

		/// <summary>
		/// DiffLevel is publicly settable, but any later change to ExpectedLevel or ActualLevel
		/// overwrites it with the recomputed comparison.
		/// </summary>
		public static readonly DependencyProperty DiffLevelProperty;

		public static readonly DependencyProperty DiffTypeProperty;

		public static readonly DependencyProperty ErrorBrushProperty;

		/// <summary>
		/// Like ActualConnection, this property has no change callback, so no difference flag is
		/// derived for the connection pair.
		/// </summary>
		public static readonly DependencyProperty ExcpectedConnectionProperty;

		public static readonly DependencyProperty ExpectedLevelProperty;

		public static readonly DependencyProperty ExpectedTypeProperty;

		public static readonly DependencyProperty NormalBrushProperty;

		[Category("Custom")]
		public bool ActualConnection
		{
			get
			{
				return (bool)GetValue(ActualConnectionProperty);
			}
			set
			{
				SetValue(ActualConnectionProperty, value);
			}
		}

		[Category("Custom")]
		public CanLiquidLevel ActualLevel
		{
			get
			{
				return (CanLiquidLevel)GetValue(ActualLevelProperty);
			}
			set
			{
				SetValue(ActualLevelProperty, value);
			}
		}

		[Category("Custom")]
		public SystemCanType ActualType
		{
			get
			{
				return (SystemCanType)GetValue(ActualTypeProperty);
			}
			set
			{
				SetValue(ActualTypeProperty, value);
			}
		}

		[Category("Custom")]
		public bool DiffLevel
		{
			get
			{
				return (bool)GetValue(DiffLevelProperty);
			}
			set
			{
				SetValue(DiffLevelProperty, value);
			}
		}

		[Category("Custom")]
		public bool DiffType
		{
			get
			{
				return (bool)GetValue(DiffTypeProperty);
			}
			set
			{
				SetValue(DiffTypeProperty, value);
			}
		}

		[Category("Custom")]
		public Brush ErrorBrush
		{
			get
			{
				return (Brush)GetValue(ErrorBrushProperty);
			}
			set
			{
				SetValue(ErrorBrushProperty, value);
			}
		}

		[Category("Custom")]
		public bool ExcpectedConnection
		{
			get
			{
				return (bool)GetValue(ExcpectedConnectionProperty);
			}
			set
			{
				SetValue(ExcpectedConnectionProperty, value);
			}
		}

		[Category("Custom")]
		public CanLiquidLevel ExpectedLevel
		{
			get
			{
				return (CanLiquidLevel)GetValue(ExpectedLevelProperty);
			}
			set
			{
				SetValue(ExpectedLevelProperty, value);
			}
		}

		[Category("Custom")]
		public SystemCanType ExpectedType
		{
			get
			{
				return (SystemCanType)GetValue(ExpectedTypeProperty);
			}
			set
			{
				SetValue(ExpectedTypeProperty, value);
			}
		}

		[Category("Custom")]
		public Brush NormalBrush
		{
			get
			{
				return (Brush)GetValue(NormalBrushProperty);
			}
			set
			{
				SetValue(NormalBrushProperty, value);
			}
		}

		/// <summary>
		/// The defaults pair Normal with Normal and System with System. This matches the false
		/// defaults of DiffLevel and DiffType, so the flags are consistent before any callback has
		/// fired.
		/// </summary>
		static ExpectedActualCan()
		{
			ActualConnectionProperty = DependencyProperty.Register("ActualConnection", typeof(bool), typeof(ExpectedActualCan), new PropertyMetadata(true));
			ActualLevelProperty = DependencyProperty.Register("ActualLevel", typeof(CanLiquidLevel), typeof(ExpectedActualCan), new PropertyMetadata(CanLiquidLevel.Normal, OnLevelChanged));
			ActualTypeProperty = DependencyProperty.Register("ActualType", typeof(SystemCanType), typeof(ExpectedActualCan), new PropertyMetadata(SystemCanType.System, OnTypeChanged));
			DiffLevelProperty = DependencyProperty.Register("DiffLevel", typeof(bool), typeof(ExpectedActualCan), new PropertyMetadata(false));
			DiffTypeProperty = DependencyProperty.Register("DiffType", typeof(bool), typeof(ExpectedActualCan), new PropertyMetadata(false));
			// The default brush is one object created here, and every instance that doesn't set
			// its own ErrorBrush uses it.
			ErrorBrushProperty = DependencyProperty.Register("ErrorBrush", typeof(Brush), typeof(ExpectedActualCan), new PropertyMetadata(new SolidColorBrush(Colors.Red)));
			ExcpectedConnectionProperty = DependencyProperty.Register("ExcpectedConnection", typeof(bool), typeof(ExpectedActualCan), new PropertyMetadata(true));
			ExpectedLevelProperty = DependencyProperty.Register("ExpectedLevel", typeof(CanLiquidLevel), typeof(ExpectedActualCan), new PropertyMetadata(CanLiquidLevel.Normal, OnLevelChanged));
			ExpectedTypeProperty = DependencyProperty.Register("ExpectedType", typeof(SystemCanType), typeof(ExpectedActualCan), new PropertyMetadata(SystemCanType.System, OnTypeChanged));
			NormalBrushProperty = DependencyProperty.Register("NormalBrush", typeof(Brush), typeof(ExpectedActualCan), new PropertyMetadata(new SolidColorBrush(Colors.White)));
			// Makes WPF look up the theme style keyed by ExpectedActualCan. Without this, the
			// style key of the base Control would be used and this control's template would not be
			// picked up.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ExpectedActualCan), new FrameworkPropertyMetadata(typeof(ExpectedActualCan)));
		}

		/// <summary>
		/// Both level properties share this callback, so changing either side recomputes DiffLevel.
		/// </summary>
		private static void OnLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			SetDiffLevel(d as ExpectedActualCan);
		}

		private static void OnTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			SetDiffType(d as ExpectedActualCan);
		}

		/// <summary>
		/// Example: ExpectedLevel stays Normal and ActualLevel changes to another value, so
		/// DiffLevel becomes true. Setting ActualLevel back to Normal makes it false again.
		/// DiffLevel has no callback of its own, so this write triggers nothing further here.
		/// </summary>
		private static void SetDiffLevel(ExpectedActualCan eac)
		{
			eac.DiffLevel = eac.ExpectedLevel != eac.ActualLevel;
		}

		/// <summary>
		/// Works the same way as SetDiffLevel for the type pair: the defaults System and System
		/// give false, and any mismatch gives true.
		/// </summary>
		private static void SetDiffType(ExpectedActualCan eac)
		{
			eac.DiffType = eac.ExpectedType != eac.ActualType;
		}
	}
}
