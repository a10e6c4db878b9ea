using System.Linq;
using System.Threading;
using CyviNor.Client.Services;
using CyviNor.Tests.Api;
using CyviNor.Tests.Zalnevel;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Vpn;

namespace CyviNor.Tests.Services
{
	[Collection("AccountService")]
	public class VpnServiceTests
	{
		public VpnServiceTests(AccountServiceFixture standIn)
		{
			JoinedServices.Join(standIn.Service.BaseUrl);
		}

		[Fact]
		public void ConnectingAgain_WhileTheFirstConnectionIsPending_StartsNoSecondConnection()
		{
			var users = new UserProviderService { User = new User { Username = "demo", Password = "demo-password" } };
			var vpn = new VpnService(JoinedServices.Get<ServerProviderService>(), users, JoinedServices.Get<ISettingsProviderService>(), JoinedServices.Get<NetworkConnectivityService>());
			var configuration = new ServerConfiguration { Server = TestData.Country().Cities[0].Servers[1], ConnectionType = VpnConnectionType.PPTP };
			// LogManager.Configuration is global, so it is restored in finally.
			var saved = LogManager.Configuration;
			var target = new MemoryTarget { Layout = "${message}" };
			var logging = new LoggingConfiguration();
			logging.AddTarget("memory", target);
			// Only the VpnService logger at Info or above reaches the memory target, so the assert
			// counts only its messages.
			logging.LoggingRules.Add(new LoggingRule("VpnService", LogLevel.Info, target));
			LogManager.Configuration = logging;
			try
			{
				// The connection starts on the UI thread, which has not run it yet when the second click comes.
				SynchronizationContext.SetSynchronizationContext(JoinedServices.Ui);
				vpn.Connect(configuration);
				vpn.Connect(configuration);
				JoinedServices.Ui.Pump();

				// Exactly one "Connecting to" means the second Connect did not start another
				// connection.
				Assert.Single(target.Logs, x => x.StartsWith("Connecting to"));
			}
			finally
			{
				LogManager.Configuration = saved;
				// This puts back the test context in place of the Ui context set above.
				JoinedServices.InstallContext();
			}
		}
	}
}
