using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyviNor.Client.Command;
using CyviNor.Client.Resources;
using CyviNor.Client.ViewModel.Element;
using CyviNor.Tests.Zalnevel;
using Xunit;
using ZALNEVEL.Vpn;

namespace CyviNor.Tests.ViewModels
{
	public class ConnectionCommandTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets a fresh recorder and a
		/// Disconnecting task that has not been completed.
		/// </summary>
		private readonly RecordingVpnService _vpn = new RecordingVpnService();

		[Fact]
		public void ConnectDialog_WarnsOfMaintenanceOrLoad_AndConnectsToItsTargetThroughConnectSpecificCommand()
		{
			var city = TestData.Country().Cities[0];
			var server = city.Servers[0];
			var dialog = new ConnectDialogViewModel();
			var connect = new ConnectSpecificCommand(_vpn);

			// Maintenance 3.5 hours away falls within six hours, so the dialog warns of it.
			server.ScheduledMaintenanceDate = DateTime.Now.AddHours(3.5);
			dialog.SetTarget(server);
			Assert.Equal(Strings.MAINTENANCE_SOON_TEXT, dialog.DialogMessage);
			connect.Execute(dialog.ConnectParameter);

			// At 10.5 hours there is no maintenance warning, and the load at 90 brings up the load
			// warning instead.
			server.ScheduledMaintenanceDate = DateTime.Now.AddHours(10.5);
			server.Capacity = 90;
			dialog.SetTarget(server);
			Assert.Equal(Strings.LOAD_DIALOG_TEXT, dialog.DialogMessage);

			dialog.SetTarget(city);
			Assert.Equal(string.Format(Strings.CONNECT_DIALOG_TEXT, "Frankfurt, Germany"), dialog.DialogMessage);
			connect.Execute(dialog.ConnectParameter);
			dialog.SetTarget(server.ServerConfigurations[1]);
			connect.Execute(dialog.ConnectParameter);

			// Servers and cities are connected with no type or protocol. A configuration goes
			// through its own overload. The load dialog was never confirmed, so it adds nothing.
			Assert.Equal(new[] { new object[] { server, null, null }, new object[] { city, null, null }, new object[] { server.ServerConfigurations[1] } }, _vpn.Connects);
		}

		[Fact]
		public void ConnectDialog_DoesNotWarnOfMaintenanceMoreThanSixHoursAway()
		{
			var server = TestData.Country().Cities[0].Servers[0];
			// 27.5 hours is well beyond the six-hour window.
			server.ScheduledMaintenanceDate = DateTime.Now.AddHours(27.5);
			var dialog = new ConnectDialogViewModel();

			dialog.SetTarget(server);

			Assert.Equal(string.Format(Strings.CONNECT_DIALOG_TEXT, "Frankfurt, Germany"), dialog.DialogMessage);
		}

		[Fact]
		public async Task Disconnect_AsksTheVpnService_AndCannotRunAgainUntilItIsDone_ThenSaysItCan()
		{
			var disconnect = new DisconnectCommand(_vpn);
			var announced = new List<bool>();
			// This records CanExecute each time a change is announced.
			disconnect.CanExecuteChanged += (sender, e) => announced.Add(disconnect.CanExecute(null));

			disconnect.Execute(null);
			Assert.Equal(1, _vpn.Disconnects);
			Assert.False(disconnect.CanExecute(null));

			// Completing the recorder's task is what ends the pending disconnect.
			_vpn.Disconnecting.SetResult(true);
			// The second announcement may come on another thread, so this waits up to 100 × 10 ms
			// for it.
			for (var i = 0; i < 100 && announced.Count < 2; i++)
				await Task.Delay(10);
			Assert.Equal(new[] { false, true }, announced);
		}

		[Fact]
		public void VpnError_ShowsInvalidCredentialsForAnAuthenticationFailure_ElseTheErrorsMessage()
		{
			var error = new VpnErrorViewModel(_vpn);

			_vpn.RaiseInitiateError(new VpnAuthenticationException("AUTH_FAILED"));
			Assert.Equal(ZALNEVEL.Resources.Strings.AUTHENTICATION_INVALID_CREDENTIALS, error.VpnError);

			_vpn.RaiseInitiateError(new VpnTimeoutException("timed out"));
			Assert.Equal("timed out", error.VpnError);
		}
	}
}
