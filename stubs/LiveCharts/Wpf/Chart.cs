// Plain stand-in for LiveCharts.Wpf 0.9's charts (Chart, CartesianChart, LineSeries, Axis, Separator): they hold the bound
// series and axes (and pass their DataContext on to them) but draw nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts.Wpf.Charts.Base
{
    public abstract class Chart : Control
    {
        // Default series colours.
        public static List<Color> Colors { get; set; }

        protected ObservableCollection<T> Children<T>() where T : FrameworkElement
        {
            var items = new ObservableCollection<T>();
            items.CollectionChanged += (sender, e) =>
            {
                foreach (var item in (IEnumerable<object>)e.OldItems ?? new object[0]) RemoveLogicalChild(item);
                foreach (var item in (IEnumerable<object>)e.NewItems ?? new object[0]) AddLogicalChild(item);
            };
            return items;
        }
    }
}

namespace LiveCharts.Wpf
{
    public class CartesianChart : Charts.Base.Chart
    {
        public CartesianChart()
        {
            Series = Children<LineSeries>();
            AxisX = Children<Axis>();
            AxisY = Children<Axis>();
        }

        public ObservableCollection<LineSeries> Series { get; }

        public ObservableCollection<Axis> AxisX { get; }

        public ObservableCollection<Axis> AxisY { get; }
    }

    public class LineSeries : FrameworkElement
    {
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(nameof(Values), typeof(object), typeof(LineSeries));

        public object Values { get => GetValue(ValuesProperty); set => SetValue(ValuesProperty, value); }
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty ShowLabelsProperty = DependencyProperty.Register(nameof(ShowLabels), typeof(bool), typeof(Axis), new PropertyMetadata(true));
        public static readonly DependencyProperty SeparatorProperty = DependencyProperty.Register(nameof(Separator), typeof(Separator), typeof(Axis),
            new PropertyMetadata(null, (d, e) =>
            {
                if (e.OldValue != null) ((Axis)d).RemoveLogicalChild(e.OldValue);
                if (e.NewValue != null) ((Axis)d).AddLogicalChild(e.NewValue);
            }));

        public double MinValue { get => (double)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }

        public double MaxValue { get => (double)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }

        public bool ShowLabels { get => (bool)GetValue(ShowLabelsProperty); set => SetValue(ShowLabelsProperty, value); }

        public Separator Separator { get => (Separator)GetValue(SeparatorProperty); set => SetValue(SeparatorProperty, value); }
    }

    public class Separator : FrameworkElement
    {
        public static readonly DependencyProperty StepProperty = DependencyProperty.Register(nameof(Step), typeof(double), typeof(Separator), new PropertyMetadata(double.NaN));

        public double Step { get => (double)GetValue(StepProperty); set => SetValue(StepProperty, value); }
    }
}
