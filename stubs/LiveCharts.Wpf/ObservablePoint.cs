// Stand-in for LiveCharts.Defaults.ObservablePoint (LiveCharts, core assembly of the LiveCharts.Wpf package).
namespace LiveCharts.Defaults {
    public class ObservablePoint {
        public ObservablePoint(double x, double y) {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}
