using CommandLine;
using CyviNor.Client;
using CyviNor.Client.Resources;

namespace CyviNor.Client
{
    public class Options
    {
        [Option("simple", DefaultValue = false)]
        public bool SimpleMode { get; set; }

        [Option("silent", DefaultValue = false)]
        public bool HideToTaskBar { get; set; }

        [Option("trace", DefaultValue = false)]
        public bool TraceLog { get; set; }

        [Option("kirk", DefaultValue = false)]
        public bool StarDateLogging { get; set; }
    }
}
