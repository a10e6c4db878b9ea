/*
 * Copies a sequence into an object array, replacing each null element with the converter
 * parameter; a null sequence gives null, and converting back is unsupported.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace CyviNor.Client.Utils.WPF
{
    public class EnumerableNullReplaceConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct cast throws for a non-null value that is not IEnumerable.
            var enumerable = (IEnumerable)value;

            return enumerable?.Cast<object>().Select(x => x ?? parameter).ToArray();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
