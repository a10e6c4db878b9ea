// Stand-in for LiveCharts 0.9's LiveCharts.Configurations.Mappers and CartesianMapper<T> (how a value maps to chart x/y).
using System;

namespace LiveCharts.Configurations
{
    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>() => new CartesianMapper<T>();
    }

    public class CartesianMapper<T>
    {
        public Func<T, double> XFunc { get; private set; }

        public Func<T, double> YFunc { get; private set; }

        public CartesianMapper<T> X(Func<T, double> x)
        {
            XFunc = x;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> y)
        {
            YFunc = y;
            return this;
        }
    }
}
