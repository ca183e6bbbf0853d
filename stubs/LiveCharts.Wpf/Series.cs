// Stand-in for LiveCharts.Wpf.Series (LiveCharts.Wpf package), the base of its series: a title and its values (an
// observable ChartValues), kept as plain properties the view models may set from any thread.
using System.Windows;
using System.Windows.Media;

namespace LiveCharts.Wpf {
    public abstract class Series : FrameworkElement, ISeriesView {
        public string Title { get; set; }
        public IChartValues Values { get; set; }
        public IChartValues ActualValues => Values;
        public Geometry PointGeometry { get; set; }
        public DoubleCollection StrokeDashArray { get; set; }
    }
}
