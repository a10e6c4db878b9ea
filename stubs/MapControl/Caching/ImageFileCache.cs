// Stand-in for XAML Map Control's MapControl.Caching.ImageFileCache (a named tile-image cache in a folder).
using System.IO;

namespace MapControl.Caching
{
    public class ImageFileCache
    {
        public ImageFileCache(string name, string directory)
        {
            Name = name;
            Directory = Path.Combine(directory, name);
        }

        public string Name { get; }

        public string Directory { get; }
    }
}
