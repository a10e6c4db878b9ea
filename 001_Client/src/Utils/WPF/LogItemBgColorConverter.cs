/*
 * Chooses a log row's background from its level text: the WarningColor resource for "Warn",
 * ErrorColor for "Error", and transparent otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace CyviNor.Client.Utils.WPF
{
    public class LogItemBgColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The comparison uses ToString and is case-sensitive, so only exactly "Warn" and
            // "Error" are coloured; each resource must be a SolidColorBrush or the cast throws.
            if ("Warn" == value.ToString())
            {
                return (SolidColorBrush) System.Windows.Application.Current.Resources["WarningColor"];
            }

            return "Error" == value.ToString() ? (SolidColorBrush) System.Windows.Application.Current.Resources["ErrorColor"] : Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
