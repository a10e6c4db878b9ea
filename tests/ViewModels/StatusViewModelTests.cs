using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyviNor.Client.Messages;
using CyviNor.Client.Resources;
using CyviNor.Client.Services;
using CyviNor.Client.Utils;
using CyviNor.Client.ViewModel.Element;
using CyviNor.Tests.Api;
using CyviNor.Tests.Services;
using CyviNor.Tests.Zalnevel;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using NLog.Config;
using Xunit;
using ZALNEVEL.Vpn;
using ClientResources = CyviNor.Client.Properties.Resources;

namespace CyviNor.Tests.ViewModels
{
	/// <summary>What the connect button, the tray icon and the logs view show.</summary>
	[Collection("AccountService")]
	public class StatusViewModelTests
	{
		private readonly RecordingVpnService _vpn = new RecordingVpnService();

		/// <summary>
		/// Tests in the "AccountService" collection do not run in parallel with each other, so they
		/// all share the one account service fixture joined here.
		/// </summary>
		public StatusViewModelTests(AccountServiceFixture standIn)
		{
			JoinedServices.Join(standIn.Service.BaseUrl);
		}

		[Fact]
		public void ConnectButton_IsDisabledWhileTheStateChanges_AndOffersToDisconnectOnceConnected()
		{
			var button = new ConnectButtonViewModel(_vpn);

			_vpn.SetStatus(VpnConnectionStatus.Connecting);
			Assert.False(button.IsConnectButtonEnabled);
			// The status carries TestData's first server (de-fra-1 in Frankfurt, Germany), which
			// the tray tooltip below names.
			_vpn.SetStatus(VpnConnectionStatus.Connected, TestData.Country().Cities[0].Servers[0]);
			Assert.Equal((true, ClientResources.DISCONNECT_TEXT), (button.IsConnectButtonEnabled, button.ButtonText));
			_vpn.SetStatus(VpnConnectionStatus.Disconnecting);
			Assert.False(button.IsConnectButtonEnabled);
			_vpn.SetStatus(VpnConnectionStatus.Disconnected);
			Assert.Equal((true, ClientResources.CONNECT_TEXT), (button.IsConnectButtonEnabled, button.ButtonText));
		}

		[Fact]
		public async Task Tray_ShowsTheConnectionAndTheCurrentIp_AndTellsTheUserOfEachChange()
		{
			var networkInfo = JoinedServices.Get<INetworkInfoService>();
			var tray = new TaskbarViewModel(_vpn, JoinedServices.Get<UserProviderService>(), networkInfo);
			var told = new List<string>();
			// Only notifications sent after this registration are collected, so the list holds
			// exactly the two status changes that follow.
			Messenger.Default.Register<NotifyUserMessage>(told, message => told.Add(message.Message));

			_vpn.SetStatus(VpnConnectionStatus.Connected, TestData.Country().Cities[0].Servers[0]);
			Assert.Equal(string.Format(Strings.TASKBAR_STATUS, Strings.TASKBAR_CONNECTED), tray.StatusLabel);
			Assert.EndsWith("/cyvinor-connected.ico", tray.IconSource);
			Assert.Equal(string.Format(Strings.TASKBAR_TOOLTIP_CONNECTED, "Frankfurt, Germany"), tray.ToolTipText);
			_vpn.SetStatus(VpnConnectionStatus.Disconnected);
			Assert.Equal((Strings.TASKBAR_TOOLTIP_DISCONNECTED, string.Format(Strings.TASKBAR_STATUS, Strings.TASKBAR_DISCONNECTED)), (tray.ToolTipText, tray.StatusLabel));
			// Each status change sends one notification, and its text is the tooltip of the new
			// state, in order.
			Assert.Equal(new[] { string.Format(Strings.TASKBAR_TOOLTIP_CONNECTED, "Frankfurt, Germany"), Strings.TASKBAR_TOOLTIP_DISCONNECTED }, told);

			networkInfo.RefreshData();
			// CurrentIp is updated asynchronously after RefreshData, so poll up to 100 × 100 ms =
			// 10 s before asserting.
			for (var i = 0; i < 100 && tray.CurrentIp != "127.0.0.1"; i++)
				await Task.Delay(100);
			Assert.Equal("127.0.0.1", tray.CurrentIp);
		}

		[Fact]
		public void LogsView_ShowsWhatWasLoggedBeforeAndAfterItOpened_KeepingTheLast1000()
		{
			// The logging configuration is process-wide, so it is saved here and restored in
			// finally for the other tests.
			var saved = LogManager.Configuration;
			var target = new MemoryEventTarget();
			var configuration = new LoggingConfiguration();
			configuration.AddTarget("memory", target);
			configuration.LoggingRules.Add(new LoggingRule("LogsView", LogLevel.Debug, target));
			LogManager.Configuration = configuration;
			try
			{
				var log = LogManager.GetLogger("LogsView");
				log.Info("before");
				var view = new LoggingListViewModel();
				// "before" was logged before the view existed, so the view must pick up entries
				// the memory target already holds.
				Assert.Equal("before", view.LogCollection.Single().FormattedMessage);

				for (var i = 0; i < 1000; i++)
					log.Debug("after {0}", i);
				// Entries logged after the view opened are asserted only after the UI queue is
				// pumped.
				JoinedServices.Ui.Pump();
				// 1001 entries were logged in all. Keeping the last 1000 drops "before", so the
				// first entry left is "after 0".
				Assert.Equal((1000, "after 0", "after 999"),
					(view.LogCollection.Count, view.LogCollection.First().FormattedMessage, view.LogCollection.Last().FormattedMessage));
			}
			finally
			{
				LogManager.Configuration = saved;
			}
		}
	}
}
