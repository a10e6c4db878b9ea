using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using CyviNor.Client;
using CyviNor.Client.Services;
using CyviNor.Client.Utils;
using CyviNor.Tests.Services;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Vpn;

namespace CyviNor.Tests.ViewModels
{
	/// <summary>A VPN service that records the calls the view models and commands make (each call's arguments) and raises errors on demand.</summary>
	internal sealed class RecordingVpnService : IVpnService
	{
		/// <summary>
		/// Each entry holds one call's arguments in the overload's order. The parameterless
		/// overload records an empty array.
		/// </summary>
		public List<object[]> Connects { get; } = new List<object[]>();

		public int Disconnects { get; private set; }

		/// <summary>
		/// DisconnectConnection hands out this task, and the test completes it to finish the
		/// disconnect. It can be completed only once, so each recorder serves one test.
		/// </summary>
		public TaskCompletionSource<bool> Disconnecting { get; } = new TaskCompletionSource<bool>();

		public VpnProtocolType? ConnectionVpnProtocol => null;
		public VpnConnectionType? ConnectionVpnType => null;
		public VpnConnectionStatus ConnectionStatus { get; private set; } = VpnConnectionStatus.Disconnected;
		public Server ConnectedServer { get; private set; }
		public DateTime ConnectionStartTime => DateTime.MinValue;
		public Exception LastConnectionException => null;
		public VpnClient Client => null;

		public void Connect() => Connects.Add(new object[0]);
		public void Connect(VpnConnectionType ConnectionType, VpnProtocolType ProtocolType) => Connects.Add(new object[] { ConnectionType, ProtocolType });
		public void Connect(Server Server, VpnConnectionType? ConnectionType, VpnProtocolType? ProtocolType) => Connects.Add(new object[] { Server, ConnectionType, ProtocolType });
		public void Connect(ServerConfiguration Configuration) => Connects.Add(new object[] { Configuration });
		public void Connect(City City, VpnConnectionType? ConnectionType, VpnProtocolType? ProtocolType) => Connects.Add(new object[] { City, ConnectionType, ProtocolType });
		public void Connect(Country Country, VpnConnectionType? ConnectionType, VpnProtocolType? ProtocolType) => Connects.Add(new object[] { Country, ConnectionType, ProtocolType });

		/// <summary>
		/// Both Disconnect and DisconnectConnection add to the same count.
		/// </summary>
		public void Disconnect() => Disconnects++;

		public Task DisconnectConnection()
		{
			Disconnects++;
			return Disconnecting.Task;
		}

		/// <summary>
		/// VpnInitiateError is the only event a test can raise through the recorder.
		/// </summary>
		public void RaiseInitiateError(Exception error) => VpnInitiateError?.Invoke(this, new ExceptionEventArgs(error));

		/// <summary>
		/// Changes the status, announced on the UI thread, then the connected server, as VpnService's connect does; then the
		/// UI thread runs what was posted.
		/// </summary>
		public void SetStatus(VpnConnectionStatus status, Server server = null)
		{
			// The order matters: the announcement is only posted, and the server is set before the
			// pump, so handlers already see the new server when they run.
			ConnectionStatus = status;
			Execute.PostToUIThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConnectionStatus))));
			ConnectedServer = server;
			// Pumping runs the posted announcement before the caller continues.
			JoinedServices.Ui.Pump();
		}

		public event PropertyChangedEventHandler PropertyChanged;
#pragma warning disable CS0067 // the view models subscribe; these tests do not raise them
		public event EventHandler<BandwidthStatisticsEventArgs> BandwidthChanged;
		public event EventHandler<ConnectionStatusEventArgs> VpnStatusChanged;
		public event EventHandler<EventArgs> VpnConnected;
		public event EventHandler<EventArgs> VpnDisconnected;
		public event EventHandler<ExceptionEventArgs> VpnConnectionError;
#pragma warning restore CS0067
		public event EventHandler<ExceptionEventArgs> VpnInitiateError;
	}
}
