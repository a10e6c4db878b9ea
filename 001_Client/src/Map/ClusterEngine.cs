using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CyviNor.Client.Map
{
    /// <summary>
    /// Shows the city pins of a map in clusters: the cities carry no coordinates, so the cities of one country share
    /// one pin, whose content is the list of the country's city pins shown through the expanded template.
    /// </summary>
    public class ClusterEngine<T> : WrapPanel, IDisposable where T : CityPushpin
    {
        public ClusterEngine(MapControl.Map map, List<T> pushpins, DataTemplate expandedTemplate)
        {
            // Pins without a city, or whose city has no country code, all fall into one shared
            // null-key group.
            foreach (var cluster in pushpins.GroupBy(pin => pin.City?.CountryCountryCode))
            {
                // Only the group's first pin joins the panel. The others appear only inside its
                // content list.
                var pin = cluster.First();
                pin.Content = cluster.Cast<object>().ToList();
                pin.ContentTemplate = expandedTemplate;
                Children.Add(pin);
            }

            map.Children.Add(this);
        }

        public void Dispose()
        {
            // This empties the panel but leaves the panel itself on the map.
            Children.Clear();
        }
    }
}
