// Stand-in for XAML Map Control's MapControl.TileImageLoader (holds the tile cache; this stand-in loads no tiles).
using System;
using System.IO;
using MapControl.Caching;

namespace MapControl
{
    public static class TileImageLoader
    {
        public static ImageFileCache Cache { get; set; }

        public static string DefaultCacheFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MapControl", "TileCache");
    }
}
