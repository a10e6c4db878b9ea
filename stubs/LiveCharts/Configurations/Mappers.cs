// Stand-in for LiveCharts 0.9's LiveCharts.Configurations.Mappers and CartesianMapper<T> (how a value maps to chart x/y:
// the mapper keeps its two functions).
using System;
using System.Windows;

namespace LiveCharts.Configurations
{
    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>() => new CartesianMapper<T>();
    }

    public class CartesianMapper<T>
    {
        private Func<T, double> _x;
        private Func<T, double> _y;

        public CartesianMapper<T> X(Func<T, double> x)
        {
            _x = x;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> y)
        {
            _y = y;
            return this;
        }

        internal Point Map(T value) => new Point(_x(value), _y(value));
    }
}
