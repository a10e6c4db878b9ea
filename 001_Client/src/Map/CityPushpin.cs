using ZALNEVEL.Data.Entity;

namespace CyviNor.Client.Map
{
    /// <summary>
    /// A map pin that stands for a city.
    /// </summary>
    public class CityPushpin : MapControl.Pushpin
    {
        /// <summary>
        /// This may be null. ClusterEngine then puts the pin in the group keyed by a null country
        /// code.
        /// </summary>
        public City City { get; set; }
    }
}
