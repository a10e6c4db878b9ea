/*
 * Sums the servers not marked hidden across a list of city pushpins; a value that is not a
 * List<object> yields null, and ConvertBack always returns null.
 */
using CyviNor.Client.Map;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using ZALNEVEL.Data.Entity;


namespace CyviNor.Client.Utils.WPF
{
    public class CityListToServerCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var cities = value as List<Object>;

            // Each element must be a CityPushpin, since Cast throws on any other element type.
            return cities?.Cast<CityPushpin>().Sum(
                x => x.City.Servers.Count(server => !server.IsHidden));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
