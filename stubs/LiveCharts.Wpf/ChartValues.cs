// Compile-only stand-in for LiveCharts.ChartValues<T> (LiveCharts, core assembly of the LiveCharts.Wpf package): an
// observable list of the points of one series.
using System.Collections.ObjectModel;

namespace LiveCharts {
    public class ChartValues<T> : ObservableCollection<T>, IChartValues {
    }
}
