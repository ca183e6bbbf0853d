/*
 * Draws a templated progress bar whose tick is sized from CurrentValue as a percent of the inner
 * container's usable width, or, in indeterminate mode, sweeps a 20% wide tick back and forth by
 * animating its Margin. Property callbacks, the inner container's SizeChanged and Loaded all
 * funnel into Eval, which recomputes the tick and then starts or stops the storyboard and sets
 * Visibility. Nothing runs until OnApplyTemplate has found the template parts and set
 * _templateReady. TickWidth is an output written by this code rather than an input.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GalvoTro.Icons.InstrumentGenericIcons
{
    /// <summary>
    /// Follow steps 1a or 1b and then 2 to use this custom control in a XAML file.
    ///
    /// Step 1a) Using this custom control in a XAML file that exists in the current project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:GalvoTro.Icons.InstrumentGenericIcons"
    ///
    ///
    /// Step 1b) Using this custom control in a XAML file that exists in a different project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:GalvoTro.Icons.InstrumentGenericIcons;assembly=GalvoTro.Icons"
    ///
    /// You will also need to add a project reference from the project where the XAML file lives
    /// to this project and Rebuild to avoid compilation errors:
    ///
    ///     Right click on the target project in the Solution Explorer and
    ///     "Add Reference"->"Projects"->[Browse to and select this project]
    ///
    ///
    /// Step 2)
    /// Go ahead and use your control in the XAML file.
    ///
    ///     <MyNamespace:ProgressBarControl/>
    ///
    /// </summary>
    [TemplatePart(Name = "PART_Inner_Container", Type = typeof(Border))]
    [TemplatePart(Name = "PART_Tick", Type = typeof(Border))]
    [TemplatePart(Name = "PART_Outer_Container", Type = typeof(Border))]
    [Browsable(false)]
    public class ProgressBarControl : Control
    {
        /// <summary>
        /// Of these registrations, BorderColor, FillColor and TickWidth have no change callback;
        /// CurrentValue only recomputes the tick, and every other property runs the full Eval.
        /// </summary>
        public static readonly DependencyProperty BorderColorProperty =
           DependencyProperty.Register("BorderColor", typeof(Brush), typeof(ProgressBarControl), new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public static readonly DependencyProperty ContentPaddingProperty =
                     DependencyProperty.Register("ContentPadding", typeof(Thickness), typeof(ProgressBarControl), new PropertyMetadata(new Thickness(1), OnPropertyChanged));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ProgressBarControl), new PropertyMetadata(new CornerRadius(0), OnPropertyChanged));

        public static readonly DependencyProperty CurrentValueProperty =
  DependencyProperty.Register("CurrentValue", typeof(double), typeof(ProgressBarControl), new PropertyMetadata((double)0, ComputeNewMarkPoisition));

        public static readonly DependencyProperty FillColorProperty =
                     DependencyProperty.Register("FillColor", typeof(Brush), typeof(ProgressBarControl), new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public static readonly DependencyProperty HideWhenNoProcessPendingProperty =
            DependencyProperty.Register("HideWhenNoProcessPending", typeof(bool), typeof(ProgressBarControl), new PropertyMetadata(false, OnPropertyChanged));

        /// <summary>
        /// Seconds for one sweep in one direction; with AutoReverse a full round trip takes twice
        /// this, so the default of 2 gives 4 seconds.
        /// </summary>
        public static readonly DependencyProperty IndeterminateAnimationSpeedProperty =
DependencyProperty.Register("IndeterminateAnimationSpeed", typeof(double), typeof(ProgressBarControl), new PropertyMetadata((double)2, OnPropertyChanged));

        public static readonly DependencyProperty IsIndeterminateProperty =
                                DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBarControl), new PropertyMetadata(false, OnPropertyChanged));

        public static readonly DependencyProperty IsProcessPendingProperty =
    DependencyProperty.Register("IsProcessPending", typeof(bool), typeof(ProgressBarControl), new PropertyMetadata(false, OnPropertyChanged));

        public static readonly DependencyProperty TickPaddingProperty =
                    DependencyProperty.Register("TickPadding", typeof(Thickness), typeof(ProgressBarControl), new PropertyMetadata(new Thickness(0), OnPropertyChanged));

        /// <summary>
        /// Having no callback matters here: ComputeTickPosition and ManageUndeterminateAnimation
        /// write this property, and a value set from outside is overwritten on the next Eval.
        /// </summary>
        public static readonly DependencyProperty TickWidthProperty =
            DependencyProperty.Register("TickWidth", typeof(double), typeof(ProgressBarControl), new PropertyMetadata((double)0));


        /// <summary>
        /// Animates the tick's Margin from From to To; AutoReverse with RepeatBehavior.Forever
        /// keeps it bouncing until the storyboard is stopped.
        /// </summary>
        private readonly ThicknessAnimation _indeterminateAnimation;
        /// <summary>
        /// The target property is fixed once in the constructor, but the target element is set on
        /// each start because Tick exists only after the template is applied.
        /// </summary>
        private readonly Storyboard _indeterStoryBoard;
        /// <summary>
        /// Set in OnApplyTemplate; every callback checks it so that nothing touches the template
        /// parts while they are still null.
        /// </summary>
        private Boolean _templateReady;

        static ProgressBarControl()
        {
            // Makes WPF look up a default style keyed by this type, which supplies the template
            // with the PART_ names read in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressBarControl), new FrameworkPropertyMetadata(typeof(ProgressBarControl)));
        }

        public ProgressBarControl()
        {
            _indeterminateAnimation = new ThicknessAnimation
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever
            };

            // Property changes made before the template is applied are dropped by the
            // _templateReady check, so Loaded runs one Eval to catch up.
            this.Loaded += ProgressBarControl_Loaded;
            this._indeterStoryBoard = new Storyboard();
            this._indeterStoryBoard.Children.Add(this._indeterminateAnimation);
            Storyboard.SetTargetProperty(this._indeterminateAnimation, new PropertyPath("Margin"));
        }

        [Category("Custom")]
        public Brush BorderColor
        {
            get => (Brush)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        [Category("Custom")]
        public Thickness ContentPadding
        {
            get => (Thickness)GetValue(ContentPaddingProperty);
            set => SetValue(ContentPaddingProperty, value);
        }

        [Category("Custom")]
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        [Category("Custom")]
        public double CurrentValue
        {
            get => (double)GetValue(CurrentValueProperty);
            set => SetValue(CurrentValueProperty, value);
        }

        [Category("Custom")]
        public Brush FillColor
        {
            get => (Brush)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        [Category("Custom")]
        public Boolean HideWhenNoProcessPending
        {
            get => (Boolean)GetValue(HideWhenNoProcessPendingProperty);
            set => SetValue(HideWhenNoProcessPendingProperty, value);
        }

        [Category("Custom")]
        public double IndeterminateAnimationSpeed
        {
            get => (double)GetValue(IndeterminateAnimationSpeedProperty);
            set => SetValue(IndeterminateAnimationSpeedProperty, value);
        }

        [Category("Custom")]
        public Boolean IsIndeterminate
        {
            get => (Boolean)GetValue(IsIndeterminateProperty);
            set => SetValue(IsIndeterminateProperty, value);
        }

        [Category("Custom")]
        public Boolean IsProcessPending
        {
            get => (Boolean)GetValue(IsProcessPendingProperty);
            set => SetValue(IsProcessPendingProperty, value);
        }

        [Category("Custom")]
        public Thickness TickPadding
        {
            get => (Thickness)GetValue(TickPaddingProperty);
            set => SetValue(TickPaddingProperty, value);
        }

        [Category("Custom")]
        public double TickWidth
        {
            get => (double)GetValue(TickWidthProperty);
            set => SetValue(TickWidthProperty, value);
        }

        /// <summary>
        /// These template parts stay null until OnApplyTemplate, and they become null if the
        /// template lacks a part or the part is not a Border.
        /// </summary>
        private Border InnerContainer { get; set; }

        private Border OuterContainer { get; set; }

        private Border Tick { get; set; }

        /// <summary>
        /// Recomputes only the tick width; visibility and the indeterminate animation are left
        /// unchanged.
        /// </summary>
        private static void ComputeNewMarkPoisition(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ProgressBarControl uc && uc._templateReady)
            {
                uc.ComputeTickPosition();
            }
        }

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyChanged(d);
        }

        private static void PropertyChanged(DependencyObject d)
        {
            if (d is ProgressBarControl uc && uc._templateReady)
            {
                uc.Eval();
            }
        }

        private void ComputeTickPosition()
        {
            double maximiumValue = GetRealInternalSpace();
            double fromPercentValue = CurrentValue;
            // The value is treated as a percent of the usable width, for example 25 with 200 units
            // of space gives 200 * 25 / 100 = 50.
            double computeNewXMarkPosition = maximiumValue * fromPercentValue / 100;
            this.TickWidth = computeNewXMarkPosition;
        }

        /// <summary>
        /// The order matters: when the animation starts, it overwrites the width just computed with
        /// the fixed 20% sweep width.
        /// </summary>
        private void Eval()
        {
            this.ComputeTickPosition();
            this.ManageUndeterminateAnimation();
        }

        /// <summary>
        /// A new width changes the usable space, so both the tick width and the sweep end point
        /// must be recomputed.
        /// </summary>
        private void InnerContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Eval();
        }

        /// <summary>
        /// Visibility changes only while IsIndeterminate is true: Visible while sweeping, and when
        /// no process is pending, Hidden or Visible depending on HideWhenNoProcessPending. In
        /// determinate mode this method never touches Visibility.
        /// </summary>
        private void ManageUndeterminateAnimation()
        {
            // The animation runs only when both flags are true; every other combination
            // stops it.
            if (this.IsIndeterminate == true && IsProcessPending == true)
            {
                this.Visibility = Visibility.Visible;
                double maximiumValue = this.GetRealInternalSpace();
                // For example, 300 units of space give a tick 60 wide and an end margin of 240, so
                // the tick's right edge stops at the end of the space.
                this.TickWidth = maximiumValue * 20 / 100;
                var newEnd = maximiumValue - this.TickWidth;
                _indeterminateAnimation.From = new Thickness(0, 0, 0, 0);
                _indeterminateAnimation.To = new Thickness(newEnd, 0, 0, 0);
                _indeterminateAnimation.Duration = TimeSpan.FromSeconds(this.IndeterminateAnimationSpeed);
                // The target is rebound on each start so the animation follows the current Tick,
                // and Begin restarts the sweep from From with the new end point.
                Storyboard.SetTarget(_indeterminateAnimation, Tick);
                this._indeterStoryBoard.Begin();

                return;
            }

            if (IsProcessPending == false)
            {
                if (this.IsIndeterminate == true && this.HideWhenNoProcessPending == true)
                {
                    this.Visibility = Visibility.Hidden;
                }

                if (this.IsIndeterminate == true && this.HideWhenNoProcessPending == false)
                {
                    this.Visibility = Visibility.Visible;
                }

            }

            // Reached whenever either flag is false, which halts any running sweep.
            this._indeterStoryBoard.Stop();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // PART_Inner_Container is required: it is dereferenced below and in
            // GetRealInternalSpace without a null check.
            this.InnerContainer = this.GetTemplateChild("PART_Inner_Container") as Border;
            this.OuterContainer = this.GetTemplateChild("PART_Outer_Container") as Border;
            this.Tick = this.GetTemplateChild("PART_Tick") as Border;
            // Set before the SizeChanged subscription, so the first size change already passes the
            // ready check.
            this._templateReady = true;
            this.InnerContainer.SizeChanged += this.InnerContainer_SizeChanged;
        }

        private double GetRealInternalSpace()
        {
            // Left padding is subtracted twice and the right padding is ignored, for example an
            // ActualWidth of 204 with a left padding of 2 gives 200.
            return this.InnerContainer.ActualWidth - (this.InnerContainer.Padding.Left * 2);
        }

        private void ProgressBarControl_Loaded(object sender, RoutedEventArgs e)
        {
            // If the template has not been applied yet, OnApplyTemplate has not run, and Eval
            // would dereference null parts.
            if (this._templateReady)
            {
                this.Eval();
            }
        }
    }
}
