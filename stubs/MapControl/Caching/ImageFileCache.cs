// Stand-in for XAML Map Control's MapControl.Caching.ImageFileCache (a named tile-image cache in a folder; this stand-in loads no tiles, so it caches none).
namespace MapControl.Caching
{
    public class ImageFileCache
    {
        public ImageFileCache(string name, string directory)
        {
        }
    }
}
