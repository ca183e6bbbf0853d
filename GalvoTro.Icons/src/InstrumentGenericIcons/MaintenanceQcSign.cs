/*
 * Shows one of two template icons, a maintenance path or a QC path, chosen by ControlMode,
 * together with a State value and three state brushes for the template. OnApplyTemplate looks up
 * both parts and collapses them. ManageVisibility then makes exactly one visible; it runs once on
 * Loaded and again on each ControlMode change. If either part is missing, this class never changes
 * any visibility.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using GalvoTro.Icons.Descriptors;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
	[Description("This control manages Weekly Maintenance and Instrument QC states on the main view. Change the property ControlMode to switch between Maintenance and QC display")]
	[PertinentProperties("Width", "Height", "ControlMode", "Background")]
	[DemoExtract("State", MaintenanceQcState.Error)]
	[DemoExtract("ControlMode", MaintenanceQcMode.Mainenance)]
	[DemoExtract("HorizontalAlignment", HorizontalAlignment.Stretch)]
	[DemoExtract("VerticalAlignment", VerticalAlignment.Stretch)]
	[TemplatePart(Name = "PART_Qc_Icon", Type = typeof(Path))]
	[TemplatePart(Name = "PART_Maint_Icon", Type = typeof(Path))]
	[Browsable(true)]
	public class MaintenanceQcSign:MainStrokeBrushControl
	{
		public static readonly DependencyProperty AlertBrushProperty;

		public static readonly DependencyProperty ControlModeProperty;

		public static readonly DependencyProperty ErrorBrushProperty;

		public static readonly DependencyProperty StateProperty;

		public static readonly DependencyProperty WarningBrushProperty;

		/// <summary>
		/// Null until a template containing a Path named PART_Maint_Icon is applied.
		/// </summary>
		private Path _maintIcon;

		private Path _qcIcon;

		[Category("Custom")]
		[Browsable(true)]
		[DisplayName("Alert State Background")]
		[Description("Defines the sign background color in Alert state")]
		public Brush AlertBrush
		{
			get
			{
				return (Brush)GetValue(AlertBrushProperty);
			}
			set
			{
				SetValue(AlertBrushProperty, value);
			}
		}

		[Category("Custom")]
		[Browsable(true)]
		public MaintenanceQcMode ControlMode
		{
			get
			{
				return (MaintenanceQcMode)GetValue(ControlModeProperty);
			}
			set
			{
				SetValue(ControlModeProperty, value);
			}
		}

		[Category("Custom")]
		[Browsable(true)]
		[DisplayName("Error State Background")]
		[Description("Defines the sign background color in Error state")]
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
		[Browsable(true)]
		public MaintenanceQcState State
		{
			get
			{
				return (MaintenanceQcState)GetValue(StateProperty);
			}
			set
			{
				SetValue(StateProperty, value);
			}
		}

		[Category("Custom")]
		[Browsable(true)]
		[DisplayName("Warning State Background")]
		[Description("Defines the sign background color in Warning state")]
		public Brush WarningBrush
		{
			get
			{
				return (Brush)GetValue(WarningBrushProperty);
			}
			set
			{
				SetValue(WarningBrushProperty, value);
			}
		}

		static MaintenanceQcSign()
		{
			AlertBrushProperty = DependencyProperty.Register("AlertBrush", typeof(Brush), typeof(MaintenanceQcSign), new PropertyMetadata(new SolidColorBrush(Colors.White)));
			// ControlMode is the only property here with a change callback. State and the brushes
			// trigger no code in this class.
			ControlModeProperty = DependencyProperty.Register("ControlMode", typeof(MaintenanceQcMode), typeof(MaintenanceQcSign), new PropertyMetadata(MaintenanceQcMode.Mainenance, ControleModechanged));
			ErrorBrushProperty = DependencyProperty.Register("ErrorBrush", typeof(Brush), typeof(MaintenanceQcSign), new PropertyMetadata(new SolidColorBrush(Colors.Red)));
			StateProperty = DependencyProperty.Register("State", typeof(MaintenanceQcState), typeof(MaintenanceQcSign), new PropertyMetadata(MaintenanceQcState.Valid));
			WarningBrushProperty = DependencyProperty.Register("WarningBrush", typeof(Brush), typeof(MaintenanceQcSign), new PropertyMetadata(new SolidColorBrush(Colors.Orange)));
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MaintenanceQcSign), new FrameworkPropertyMetadata(typeof(MaintenanceQcSign)));
		}

		/// <summary>
		/// If ControlMode is set before the template is applied, ManageVisibility finds no parts
		/// and does nothing. The Loaded handler covers that case later.
		/// </summary>
		private static void ControleModechanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as MaintenanceQcSign).ManageVisibility();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The "as Path" cast gives null when the part is absent or has another type;
			// ControlsAreREady checks for that.
			_qcIcon = GetTemplateChild("PART_Qc_Icon") as Path;
			_maintIcon = GetTemplateChild("PART_Maint_Icon") as Path;
			// Both icons start collapsed, so neither shows until ManageVisibility picks one.
			if (ControlsAreREady())
			{
				_maintIcon.Visibility = Visibility.Collapsed;
				_qcIcon.Visibility = Visibility.Collapsed;
			}
		}

		private void ManageVisibility()
		{
			if (ControlsAreREady())
			{
				// Any mode other than Mainenance shows the QC icon instead.
				if (ControlMode == MaintenanceQcMode.Mainenance)
				{
					_qcIcon.Visibility = Visibility.Collapsed;
					_maintIcon.Visibility = Visibility.Visible;
				}
				else
				{
					_maintIcon.Visibility = Visibility.Collapsed;
					_qcIcon.Visibility = Visibility.Visible;
				}
			}
		}

		public MaintenanceQcSign()
		{
			Loaded += new RoutedEventHandler(MaintenanceQcSign_Loaded);
		}

		private bool ControlsAreREady()
		{
			// Both parts are required. With either one null, callers skip every visibility change
			// rather than dereference null.
			if (_qcIcon != null)
			{
				return _maintIcon != null;
			}
			return false;
		}

		private void MaintenanceQcSign_Loaded(object sender, RoutedEventArgs e)
		{
			// Unsubscribing first makes this handler run only once, even if Loaded is raised
			// again. After that, updates come only from ControleModechanged.
			Loaded -= MaintenanceQcSign_Loaded;
			ManageVisibility();
		}
	}
}
