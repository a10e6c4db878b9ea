// Stand-in for LiveCharts 0.9's LiveCharts.ChartValues<T> (the observable values a series plots) and LiveCharts.Charting
// (keeps the global mappers by value type; the stand-in's chart maps each value to its x/y point through them).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using LiveCharts.Configurations;

namespace LiveCharts
{
    public class ChartValues<T> : ObservableCollection<T>
    {
    }

    public static class Charting
    {
        private static readonly Dictionary<Type, Func<object, Point>> _mappers = new Dictionary<Type, Func<object, Point>>();

        public static void For<T>(CartesianMapper<T> config) => _mappers[typeof(T)] = value => config.Map((T)value);

        // The x/y point of a value, through the mapper registered for its type.
        internal static Point Map(object value) => _mappers[value.GetType()](value);
    }
}
