namespace CyviNor.Client
{
    /// <summary>
    /// These values must equal the keys of the brushes defined in the application resources.
    /// </summary>
    public static class Constants
    {
        // Keys of the brushes the connect button takes from the application resources.
        public const string ConnectBrush = "ConnectBrush";
        public const string ConnectedBrush = "ConnectedBrush";
    }
}
