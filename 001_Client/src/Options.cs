/*
 * Declares the command-line options parsed with the CommandLine library: four boolean switches
 * that are false when absent, plus any positional arguments collected in order.
 */
using CommandLine;
using CyviNor.Client;
using CyviNor.Client.Resources;

namespace CyviNor.Client
{
    public class Options
    {
        [Option("simple", Default = false)]
        public bool SimpleMode { get; set; }

        [Option("silent", Default = false)]
        public bool HideToTaskBar { get; set; }

        [Option("trace", Default = false)]
        public bool TraceLog { get; set; }

        [Option("kirk", Default = false)]
        public bool StarDateLogging { get; set; }

        // Positional arguments, among them the logon task's "startup-run" or "startup-hide" (SettingsProviderService).
        [Value(0)]
        public System.Collections.Generic.IEnumerable<string> StartupArguments { get; set; }
    }
}
