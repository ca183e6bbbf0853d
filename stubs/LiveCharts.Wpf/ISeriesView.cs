// Stand-in for LiveCharts.Definitions.Series.ISeriesView (LiveCharts, core assembly of the LiveCharts.Wpf
// package); declared in LiveCharts here, the namespace the tools import.
namespace LiveCharts {
    public interface ISeriesView {
        IChartValues Values { get; set; }
        IChartValues ActualValues { get; }
    }
}
