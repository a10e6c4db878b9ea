/*
 * Formats a bound value for display: null becomes the text "Null", enums go through the
 * ToParameterValue extension with their first letter uppercased, and any other value uses
 * ToString.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ZALNEVEL.Vpn.Extensions;

namespace CyviNor.Client.Utils.WPF
{
    public class ParameterValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return "Null";
            }

            var enumeration = value as Enum;

            if (enumeration != null)
            {
                return UppercaseFirst(enumeration.ToParameterValue());
            }

            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo cultureInfo)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns an empty string for null or empty input; otherwise only the first character is
        /// uppercased, using the current culture, so "abc" becomes "Abc".
        /// </summary>
        public static string UppercaseFirst(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }

            var a = s.ToCharArray();
            a[0] = char.ToUpper(a[0]);

            return new string(a);
        }
    }
}
