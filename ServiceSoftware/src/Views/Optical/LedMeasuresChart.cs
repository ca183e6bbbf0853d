/*
 * Chart model for LED measurements, built on a LiveCharts SeriesCollection. The collection starts
 * with one "Power" line series at index 0, which matches the static PowerSerieID. AddSerie appends
 * further titled series drawn without point markers. When a chart point is clicked,
 * DrillDownCommand formats its X value to three decimals, stores the text in Result and passes it
 * to ExecuteMoveAbsLedAxis. That delegate is assigned by the owner, and the click does nothing
 * until it is set.
 */
using GalaSoft.MvvmLight.Command;

using GalvoTro.WPF.Core;
using System;
using System.Windows.Input;
using System.Windows.Media;
using LiveCharts;
using LiveCharts.Wpf;
using LiveCharts.Defaults;
namespace ServiceSoftware.Views.Optical
{
    public class LedMeasuresChart : NotifierBase
    {
        #region Members
        /// <summary>
        /// Static and mutable, so its value is shared by every chart instance.
        /// </summary>
        public static int PowerSerieID = 0;

        private string _result;
        private string _powerMeasure;
        private Color _colorStatus;
        /// <summary>
        /// Name of the led
        /// </summary>
        public string Name { set; get; }


        #endregion

        #region Properties

        public string Result
        {
            get => _result;
            set
            {
                if (_result == value)
                {
                    return;
                }

                _result = value;
                Notify(nameof(Result));
            }
        }

        /// <summary>
        /// String of the power measure displayed on chart
        /// </summary>
        public string PowerMeasure
        {
            get => _powerMeasure;
            set
            {
                if (_powerMeasure == value)
                {
                    return;
                }

                _powerMeasure = value;
                Notify(nameof(PowerMeasure));
            }
        }

        /// <summary>
        /// Color for the status
        /// </summary>
        public Color ColorStatus
        {
            get => _colorStatus;
            set
            {
                if (_colorStatus == value)
                {
                    return;
                }

                _colorStatus = value;
                Notify(nameof(ColorStatus));
            }
        }

        public SeriesCollection LedMeasuresSeries { get; set; }

        public Func<double, string> ChartValFormatter { set; get; }

        #endregion
        public LedMeasuresChart()
        {
            this.Name = "";
            this.Result = "";
            this.PowerMeasure = "";
            this.ColorStatus = Colors.Gray;

            this.LedMeasuresSeries = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "Power"
                }
            };

            // Axis labels are rounded to one decimal, e.g. 12.34 becomes "12.3". ToString uses the
            // current culture, so the separator may be a comma.
            this.ChartValFormatter = value => Math.Round(((float)value), 1).ToString();
        }

        public void AddSerie(string title)
        {
            // Setting PointGeometry to null draws the line without markers at each point; the
            // series title comes from the caller.
            this.LedMeasuresSeries.Add(
                new LineSeries
                {
                    Title = title,
                    PointGeometry = null
                });
        }

        public Action<string> ExecuteMoveAbsLedAxis { get; set; }

        /// <summary>
        /// Command to automatically move led axis to clicked position
        /// </summary>
        public ICommand DrillDownCommand
        {
            get
            {
                // A new RelayCommand is created on every read of this property.
                return new RelayCommand<ChartPoint>(OnDrillDownCommand);
            }
        }

        private void OnDrillDownCommand(ChartPoint chartPoint)
        {
            // Without a delegate the click is ignored and Result keeps its previous text.
            if (ExecuteMoveAbsLedAxis != null)
            {
                // The "0.000" format rounds to three decimals, e.g. 12.3456 becomes "12.346". The
                // same culture-formatted string is both displayed and passed to the move delegate.
                this.Result = chartPoint.X.ToString("0.000");
                ExecuteMoveAbsLedAxis(this.Result);
            }
        }
    }
}
