// Plain stand-in for LiveCharts.Wpf 0.9's charts (Chart, CartesianChart, LineSeries, Axis, Separator): they hold the bound
// series and axes (and pass their DataContext on to them); CartesianChart draws each series' values as a line, mapped
// through Charting's mappers, x scaled between the first x axis' MinValue and MaxValue, y from the first y axis' MinValue
// up to the largest value, in Chart.Colors' order (gray where unset); it draws again when the values, the axes or its
// size change. No labels, separators, points or animation.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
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
                InvalidateVisual();
            };
            return items;
        }

        // Property-changed callback of the series and axes: their chart (their logical parent) draws again.
        internal static void Redraw(DependencyObject element, DependencyPropertyChangedEventArgs e) =>
            (((FrameworkElement)element).Parent as UIElement)?.InvalidateVisual();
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
            ClipToBounds = true;
        }

        public ObservableCollection<LineSeries> Series { get; }

        public ObservableCollection<Axis> AxisX { get; }

        public ObservableCollection<Axis> AxisY { get; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var lines = Series.Select(s => ((IEnumerable)s.Values ?? new object[0]).Cast<object>().Select(Charting.Map).ToList()).ToList();
            var minX = AxisX[0].MinValue;
            var maxX = AxisX[0].MaxValue;
            var minY = AxisY[0].MinValue;
            var maxY = lines.SelectMany(line => line).Select(p => p.Y).DefaultIfEmpty(minY).Max();
            for (var i = 0; i < lines.Count; i++)
            {
                if (lines[i].Count == 0) continue;
                var points = lines[i].Select(p => new Point(Scale(p.X, minX, maxX, ActualWidth), ActualHeight - Scale(p.Y, minY, maxY, ActualHeight))).ToList();
                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    context.BeginFigure(points[0], false, false);
                    context.PolyLineTo(points.Skip(1).ToList(), true, false);
                }
                var color = Colors != null && i < Colors.Count ? Colors[i] : System.Windows.Media.Colors.Gray;
                drawingContext.DrawGeometry(null, new Pen(new SolidColorBrush(color), 1.5), geometry);
            }
        }

        // Where value lies between min and max, on a length of pixels (0 when the range is empty or unset).
        private static double Scale(double value, double min, double max, double length) => max > min ? (value - min) / (max - min) * length : 0;
    }

    public class LineSeries : FrameworkElement
    {
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(nameof(Values), typeof(object), typeof(LineSeries),
            new PropertyMetadata(null, (d, e) =>
            {
                var series = (LineSeries)d;
                if (e.OldValue is INotifyCollectionChanged oldValues) oldValues.CollectionChanged -= series.ValuesChanged;
                if (e.NewValue is INotifyCollectionChanged newValues) newValues.CollectionChanged += series.ValuesChanged;
                Charts.Base.Chart.Redraw(d, e);
            }));

        public object Values { get => GetValue(ValuesProperty); set => SetValue(ValuesProperty, value); }

        private void ValuesChanged(object sender, NotifyCollectionChangedEventArgs e) => Charts.Base.Chart.Redraw(this, default);
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN, Charts.Base.Chart.Redraw));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN, Charts.Base.Chart.Redraw));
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
