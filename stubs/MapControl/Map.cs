// Plain stand-in for XAML Map Control's MapControl.Map and Pushpin: a panel that draws no tiles and stretches its
// children over itself (the client's cities carry no coordinates: it adds its pins in a panel of their own).
using System.Windows;
using System.Windows.Controls;

namespace MapControl
{
    public class Map : Panel
    {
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
                child.Arrange(new Rect(finalSize));
            }

            return finalSize;
        }
    }

    public class Pushpin : ContentControl
    {
    }
}
