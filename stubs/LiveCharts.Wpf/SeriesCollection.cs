// Stand-in for LiveCharts.SeriesCollection (LiveCharts, core assembly of the LiveCharts.Wpf package).
using System.Collections.ObjectModel;

namespace LiveCharts {
    public class SeriesCollection : ObservableCollection<ISeriesView> {
    }
}
