// Stand-in for LiveCharts.ChartValues<T> (LiveCharts, core assembly of the LiveCharts.Wpf package): an observable
// list of the points of one series, so whatever shows it sees each change.
using System.Collections.ObjectModel;

namespace LiveCharts {
    public class ChartValues<T> : ObservableCollection<T>, IChartValues {
    }
}
