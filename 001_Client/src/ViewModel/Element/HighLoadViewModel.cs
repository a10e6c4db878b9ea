/*
 * Keeps the server, protocol type and connection type that a VPN start was aiming for when it
 * failed with a ServerHighCapacityException, so they can be read back afterwards. The constructor
 * subscribes to the service's VpnInitiateError event, and the handler overwrites all three
 * properties on each such error.
 */
using CyviNor.Client.Services;
using GalaSoft.MvvmLight;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Vpn;

namespace CyviNor.Client.ViewModel.Element
{
	public class HighLoadViewModel : ViewModelBase
	{
		#region Properties

		private Server _intendedServer;
		private VpnProtocolType _intendedProtocolType;
		private VpnConnectionType _intendedConnectionType;


		public Server IntendedServer
		{
			get { return _intendedServer; }
			set { _intendedServer = value; }
		}

		public VpnProtocolType IntendedProtocolType
		{
			get { return _intendedProtocolType; }
			set { _intendedProtocolType = value; }
		}

		public VpnConnectionType IntendedConnectionType
		{
			get { return _intendedConnectionType; }
			set { _intendedConnectionType = value; }
		}

		#endregion

		#region Constructor / Destructor

		public HighLoadViewModel(IVpnService vpnService)
		{
			vpnService.VpnInitiateError += OnVpnInitiateError;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Listens for VPN errors
		/// </summary>
		private void OnVpnInitiateError(object sender, ExceptionEventArgs e)
		{
			// Other error types leave the last captured values in place, so the properties may
			// still describe an earlier attempt.
			if (e.Error is ServerHighCapacityException)
			{
				var error = e.Error as ServerHighCapacityException;
				IntendedServer = error.Server;
				IntendedConnectionType = error.IntendedConnectionType;
				IntendedProtocolType = error.IntendedProtocolType;
			}
		}

		#endregion
	}
}
