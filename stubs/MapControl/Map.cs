// Plain stand-in for XAML Map Control's MapControl.Map and Pushpin: a panel that draws no tiles; it places each Pushpin
// at its Location (Web Mercator, 256-pixel tiles, around Center at ZoomLevel) and stretches other children over itself.
using System;
using System.Windows;
using System.Windows.Controls;

namespace MapControl
{
    public class Map : Panel
    {
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register(nameof(Center), typeof(Location), typeof(Map),
            new FrameworkPropertyMetadata(new Location(), FrameworkPropertyMetadataOptions.AffectsArrange, OnViewportChanged));
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register(nameof(ZoomLevel), typeof(double), typeof(Map),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsArrange, OnViewportChanged));

        public Location Center { get => (Location)GetValue(CenterProperty); set => SetValue(CenterProperty, value); }

        public double ZoomLevel { get => (double)GetValue(ZoomLevelProperty); set => SetValue(ZoomLevelProperty, value); }

        public event EventHandler ViewportChanged;

        public Point LocationToViewportPoint(Location location)
        {
            var scale = 256 * Math.Pow(2, ZoomLevel);
            return new Point(
                (X(location) - X(Center)) * scale + ActualWidth / 2,
                (Y(location) - Y(Center)) * scale + ActualHeight / 2);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(availableSize);
            }

            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                if (child is Pushpin pin && pin.Location != null)
                {
                    var point = LocationToViewportPoint(pin.Location);
                    var size = child.DesiredSize;
                    child.Arrange(new Rect(new Point(point.X - size.Width / 2, point.Y - size.Height), size));
                }
                else
                {
                    child.Arrange(new Rect(finalSize));
                }
            }

            return finalSize;
        }

        private static void OnViewportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((Map)d).ViewportChanged?.Invoke(d, EventArgs.Empty);

        // Web Mercator x and y as fractions of the world width.
        private static double X(Location l) => (l.Longitude + 180) / 360;

        private static double Y(Location l)
        {
            var sin = Math.Sin(l.Latitude * Math.PI / 180);
            return 0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI);
        }
    }

    public class Pushpin : ContentControl
    {
        public static readonly DependencyProperty LocationProperty = DependencyProperty.Register(nameof(Location), typeof(Location), typeof(Pushpin),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public Location Location { get => (Location)GetValue(LocationProperty); set => SetValue(LocationProperty, value); }
    }
}
