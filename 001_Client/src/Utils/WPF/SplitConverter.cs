using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace CyviNor.Client.Utils.WPF
{
    public class SplitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An index past the last part makes ElementAt throw.
            return ((string)value).Split('.').ElementAt(int.Parse(parameter.ToString()));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
