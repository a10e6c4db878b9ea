// Stand-in for LiveCharts 0.9's LiveCharts.ChartValues<T> (the observable values a series plots) and LiveCharts.Charting
// (global mappers; the stand-in's charts plot nothing, so it keeps none).
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public class ChartValues<T> : ObservableCollection<T>
    {
    }

    public static class Charting
    {
        public static void For<T>(object config)
        {
        }
    }
}
