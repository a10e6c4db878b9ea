// Stand-in for LiveCharts 0.9's LiveCharts.Configurations.Mappers and CartesianMapper<T> (how a value maps to chart x/y;
// the stand-in's charts plot nothing, so the mapper keeps nothing).
using System;

namespace LiveCharts.Configurations
{
    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>() => new CartesianMapper<T>();
    }

    public class CartesianMapper<T>
    {
        public CartesianMapper<T> X(Func<T, double> x) => this;

        public CartesianMapper<T> Y(Func<T, double> y) => this;
    }
}
