// Stand-in for LiveCharts.ChartPoint (LiveCharts, core assembly of the LiveCharts.Wpf package).
namespace LiveCharts {
    public class ChartPoint {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
