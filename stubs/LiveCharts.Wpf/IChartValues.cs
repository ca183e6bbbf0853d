// Stand-in for LiveCharts.IChartValues (LiveCharts, core assembly of the LiveCharts.Wpf package).
using System.Collections;

namespace LiveCharts {
    public interface IChartValues : IList {
    }
}
