// Compile-only stand-in for LiveCharts.Wpf.Series (LiveCharts.Wpf package), the base of its series.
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
