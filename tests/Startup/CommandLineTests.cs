using System.Linq;
using CommandLine;
using CyviNor.Client;
using Xunit;

namespace CyviNor.Tests.Startup
{
	public class CommandLineTests
	{
		// App.Main's call, with the program's path first as Environment.GetCommandLineArgs() gives it.
		private static bool[] Parse(params string[] args)
		{
			var options = new Options();
			Parser.Default.ParseArguments(() => options, new[] { "CyviNor.Client.exe" }.Concat(args));
			// The order matches the switches --simple, --silent, --trace and --kirk in the test
			// below.
			return new[] { options.SimpleMode, options.HideToTaskBar, options.TraceLog, options.StarDateLogging };
		}

		[Fact]
		public void TheSwitches_SimpleSilentTraceKirk_SetTheirOptions_AndAreOffWhenNotGiven()
		{
			Assert.Equal(new[] { true, true, true, true }, Parse("--simple", "--silent", "--trace", "--kirk"));
			// Each switch sets only its own option: --silent sets HideToTaskBar alone.
			Assert.Equal(new[] { false, true, false, false }, Parse("--silent"));
			Assert.Equal(new[] { false, false, false, false }, Parse());
		}
	}
}
