namespace CyviNor.Utilities
{
    public static class FormatUtilities
    {
        private static readonly string[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

        /// <summary>A byte count in the largest unit that keeps it at 1 or more, e.g. "1.5 MB".</summary>
        public static string SizeSuffix(this ulong bytes)
        {
            var unit = 0;
            double value = bytes;
            // The loop stops at EB. The largest ulong is about 16 EB, so the unit index never
            // leaves the table.
            while (value >= 1024 && unit < SizeSuffixes.Length - 1)
            {
                value /= 1024;
                unit++;
            }

            // Below 1024 the exact count is shown, e.g. "512 B". Otherwise one decimal is kept,
            // e.g. 1536 becomes "1.5 KB".
            return unit == 0 ? $"{bytes} {SizeSuffixes[0]}" : $"{value:0.0} {SizeSuffixes[unit]}";
        }

        /// <summary>A rate in bytes per second, e.g. "1.5 MB/s".</summary>
        public static string SpeedSuffix(ulong bytesPerSecond)
        {
            return bytesPerSecond.SizeSuffix() + "/s";
        }
    }
}
