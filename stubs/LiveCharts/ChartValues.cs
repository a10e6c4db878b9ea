// Stand-in for LiveCharts 0.9's LiveCharts.ChartValues<T> (the observable values a series plots) and LiveCharts.Charting (global mappers).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public class ChartValues<T> : ObservableCollection<T>
    {
    }

    public static class Charting
    {
        private static readonly Dictionary<Type, object> Configurations = new Dictionary<Type, object>();

        // Sets the mapper used for every series whose values are of type T.
        public static void For<T>(object config)
        {
            lock (Configurations)
            {
                Configurations[typeof(T)] = config;
            }
        }
    }
}
