/*
 * Shows the converter parameter in place of a null value and turns that placeholder back into null
 * for the source.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CyviNor.Client.Utils.WPF
{
    public class NullReplaceConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ?? parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value, or one equal to the parameter, becomes null; any other value passes
            // through unchanged.
            return value?.Equals(parameter) ?? true ? null : value;
        }

        #endregion
    }
}
