using System;

namespace CyviNor.Utilities
{
    public static class FormatUtilities
    {
        private static readonly string[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

        /// <summary>A byte count in the largest unit that keeps it at 1 or more, e.g. "1.5 MB".</summary>
        public static string SizeSuffix(this ulong bytes)
        {
            var unit = bytes == 0 ? 0 : (int)Math.Log(bytes, 1024);
            var value = bytes / Math.Pow(1024, unit);
            return unit == 0 ? $"{bytes} {SizeSuffixes[0]}" : $"{value:0.0} {SizeSuffixes[unit]}";
        }

        /// <summary>A rate in bytes per second, e.g. "1.5 MB/s".</summary>
        public static string SpeedSuffix(ulong bytesPerSecond)
        {
            return bytesPerSecond.SizeSuffix() + "/s";
        }
    }
}
