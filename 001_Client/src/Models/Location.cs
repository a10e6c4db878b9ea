namespace CyviNor.Client.Models
{
    /// <summary>
    /// Plain city and country names. Both stay null until set.
    /// </summary>
    public class Location
    {
        public string City { get; set; }

        public string Country { get; set; }
    }
}
