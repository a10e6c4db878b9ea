/*
 * Ignores the bound value and always returns the FontColor3 brush from application resources, so
 * every log item gets the same foreground.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace CyviNor.Client.Utils.WPF
{
    public class LogItemFgColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The resource must be a SolidColorBrush, or the cast throws.
            return (SolidColorBrush) System.Windows.Application.Current.Resources["FontColor3"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
