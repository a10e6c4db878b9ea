/*
 * Holds process-wide Settings in a static property; Load replaces them and raises the private
 * SettingsChanged event with a null sender.
 */
using System;
using ZALNEVEL.Data.Entity;

namespace ZALNEVEL
{
    public class VpnFrameworkConfiguration
    {
        public static Settings Settings { get; private set; }

        public static void Load(Settings settings)
        {
            Settings = settings;
            SettingsChanged?.Invoke(null, settings);
        }

        private static event EventHandler<Settings> SettingsChanged;
    }
}
