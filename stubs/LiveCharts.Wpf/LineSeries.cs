// Stand-in for LiveCharts.Wpf.LineSeries (LiveCharts.Wpf package).
namespace LiveCharts.Wpf {
    public class LineSeries : Series {
        public double PointGeometrySize { get; set; }
        public double LineSmoothness { get; set; }
    }
}
