/*
 * Runs the OpenVPN executable as a child process and turns what it prints into connection status
 * changes. StartOpenVpnClient, on a background task, starts the process, routes stdout lines to
 * HandleProcessStdOut, sets Connecting, then answers the credential prompts read from stderr. Each
 * stdout line is appended to the log file and matched against marker strings to set progress,
 * Connected, or Exception through HandleProcessException, which logs, records the exception and
 * stops the process. A timer polls the TAP interface's IPv4 counters while Connected. The Status
 * setter suppresses repeated values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using ZALNEVEL.Resources;
using Timer = System.Timers.Timer;

namespace ZALNEVEL.Vpn.Connection.OpenVpn
{
	/// <summary>
	/// Class to manage the OpenVpn client
	/// </summary>
	internal class OpenVpnHandler : IDisposable
	{
		/// <summary>
		/// Each marker is matched with Contains anywhere in a stdout line.
		/// </summary>
		private const string ERROR_STRING = "Initialization Sequence Completed With Errors";
		private const string EXITED_STRING = "Exiting";
		private const string CONFIG_ERROR_STRING = "Options error:";
		private const string TLS_ERROR_STRING = "TLS_ERROR";
		private const string ROUTE_ADD_ERROR = "ERROR: Windows route add command failed";

		private const string SUCCESS_STRING = "Initialization Sequence Completed";
		private const string AUTH_FAILURE_STRING = "AUTH_FAILED";
		private const string RECONNECT_STRING = "SIGUSR1";

		private const string CONNECTING_STATUS_CONNECTION_INITIATED = "Peer Connection Initiated";
		private const string CONNECTING_STATUS_INITIATING_VPN = "Successful ARP Flush on interface";

		/// <summary>
		/// The whole text, spacing included, must occur in the line to match.
		/// </summary>
		private const string OPENVPN_TAP_READ_ERROR = "read from TUN/TAP : The I/O operation has been aborted because of either a thread exit or an application request.   (code=995)";

		private string _ConfigurationDirectory;
		private string _ConfigurationFileName;
		private string _OpenVpnDirectory;
		private string _OpenVpnLogFileName;
		private TimeSpan _Timeout;
		private NetworkCredential _Credentials;
		private Process _OpenVpnProcess;
		/// <summary>
		/// This event is signalled on a successful connect and on every stop.
		/// </summary>
		private AutoResetEvent _ConnectingEvent;

		public event EventHandler<ConnectionStatusEventArgs> OpenVpnStatusChanged;
		event EventHandler<BandwidthStatisticsEventArgs> _InternalBandwidthStatisticsChanged;

		/// <summary>
		/// The timer is recreated here if the last unsubscribe or Dispose cleared it. The interval
		/// is the rate in seconds times 1000, so a rate of 2 gives 2000 ms, and a rate of 0 or less
		/// makes the Timer constructor throw.
		/// </summary>
		protected virtual void OnOpenVpnStatusChanged(ConnectionStatusEventArgs e)
		{
			if (e.Status == VpnConnectionStatus.Connected)
			{
				if (_OpenVpnBandwidthPollingTimer == null)
				{
					_OpenVpnBandwidthPollingTimer = new Timer(_OpenVpnBandwidthUpdateRate * 1000);
					_OpenVpnBandwidthPollingTimer.Elapsed += OpenVpnBandwidthPollingTimerOnElapsed;
				} 

				_OpenVpnBandwidthPollingTimer.Start();
			}

			OpenVpnStatusChanged?.Invoke(this, e);
		}

		private VpnConnectionStatus _Status;
		private Exception _Exception;
		private int _OpenVpnBandwidthUpdateRate;
		private NetworkInterface _OpenVpnTapInterface;
		private Timer _OpenVpnBandwidthPollingTimer;

		/// <summary>
		/// Subscribe to this event to receive updates on bytes transmitted/received of the openvpn client - interval can be configured via the OpenVpnConfiguration
		/// </summary>
		public event EventHandler<BandwidthStatisticsEventArgs> BandwidthStatisticsChanged
		{
			// This only creates the timer; it starts when the status becomes Connected, so
			// subscribers must attach before then.
			add
			{
				_InternalBandwidthStatisticsChanged += value;

				if (_OpenVpnBandwidthPollingTimer == null)
				{
					_OpenVpnBandwidthPollingTimer = new Timer(_OpenVpnBandwidthUpdateRate * 1000);

					_OpenVpnBandwidthPollingTimer.Elapsed += OpenVpnBandwidthPollingTimerOnElapsed;
				}
			}
			remove
			{
				_InternalBandwidthStatisticsChanged -= value;
				// When the last subscriber leaves and the timer is running, the timer is stopped,
				// disposed and cleared, so a later add or Connected rebuilds it.
				if (_InternalBandwidthStatisticsChanged == null)
				{
					if (_OpenVpnBandwidthPollingTimer?.Enabled == true)
					{
						_OpenVpnBandwidthPollingTimer.Stop();
						_OpenVpnBandwidthPollingTimer.Dispose();
						_OpenVpnBandwidthPollingTimer = null;
					}
				}
			}
		}

		protected virtual void OnBandwidthStatisticsChanged(BandwidthStatisticsEventArgs e)
		{
			_InternalBandwidthStatisticsChanged?.Invoke(this, e);
		}

		/// <summary>
		/// This runs on a thread-pool thread. It rechecks Connected so ticks after a stop emit
		/// nothing, and it skips the tick silently if reading the statistics throws.
		/// </summary>
		private void OpenVpnBandwidthPollingTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
		{
			if (_OpenVpnTapInterface != null && Status == VpnConnectionStatus.Connected)
			{
				try
				{
					IPv4InterfaceStatistics ips4 = _OpenVpnTapInterface.GetIPv4Statistics();

					// The counters are cumulative since the interface came up, and they are cast
					// from long.
					OnBandwidthStatisticsChanged(new BandwidthStatisticsEventArgs((ulong) ips4.BytesSent, (ulong) ips4.BytesReceived));
				}
				catch (Exception)
				{
				}
			}
		}

		public OpenVpnHandler(string ConfigurationDirectory, string ConfigurationFileName, string OpenVpnDirectory, string OpenVpnLogFileName, TimeSpan Timeout, NetworkCredential Credentials, NetworkInterface VpnNetworkInterface, int BandwidthUpdateRate)
		{
			_ConfigurationDirectory = ConfigurationDirectory;
			_ConfigurationFileName = ConfigurationFileName;
			_OpenVpnDirectory = OpenVpnDirectory;
			_OpenVpnLogFileName = OpenVpnLogFileName;
			_Timeout = Timeout;
			_Credentials = Credentials;
			_OpenVpnTapInterface = VpnNetworkInterface;
			_OpenVpnBandwidthUpdateRate = BandwidthUpdateRate;
			_ConnectingEvent = new AutoResetEvent(false);
			// No subscriber can exist yet, so any event raised here reaches nobody.
			Status = VpnConnectionStatus.Disconnected;
		}

		/// <summary>
		/// This disposes the process object and timer but does not kill the process or change
		/// Status.
		/// </summary>
		public void Dispose()
		{
			_OpenVpnProcess?.Dispose();
			try
			{
				_OpenVpnBandwidthPollingTimer?.Dispose();
			}
			catch
			{
			}
			_OpenVpnBandwidthPollingTimer = null;
		}

		public VpnConnectionStatus Status
		{
			get
			{
				return _Status;
			}
			protected set
			{
				if (_Status == value) return;

				_Status = value;

				OnOpenVpnStatusChanged(new ConnectionStatusEventArgs(value));
			}
		}

		public Exception Exception
		{
			set
			{
				_Exception = value;
			}
			get
			{
				return _Exception;
			}
		}

		/// <summary>
		/// The returned task ends once credential handling returns, not when connected. Failures
		/// surface as the Exception status, not as a faulted task.
		/// </summary>
		public Task  StartOpenVpnClient(string openVpnFileName)
		{
			return Task.Factory.StartNew(() =>
			{
				string fullPath = Path.Combine(_OpenVpnDirectory, openVpnFileName);

				if (!File.Exists(fullPath))
				{
					HandleProcessException(new OpenVpnNotFoundException(string.Format(Strings.OPENVPN_NOT_FOUND, fullPath)));

					return;
				}

				ProcessStartInfo processStartInfo = new ProcessStartInfo
				{
					FileName = fullPath,
					Arguments = $"\"{Path.Combine(_ConfigurationDirectory, _ConfigurationFileName)}\"",
					CreateNoWindow = true,
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					UseShellExecute = false
				};

				try
				{
					_OpenVpnProcess = Process.Start(processStartInfo);
				}
				catch (Exception exception)
				{
					HandleProcessException(new OpenVpnCantExecuteException(Strings.OPENVPN_CANT_START, exception));

					return;
				}

				// The handler is attached before reading begins so that no early line is missed.
				_OpenVpnProcess.OutputDataReceived += HandleProcessStdOut;
				_OpenVpnProcess.BeginOutputReadLine();

				Status = VpnConnectionStatus.Connecting;

				try
				{
					// This blocks the task thread until both prompts are answered or stderr ends.
					HandleProcessAuthentication(_OpenVpnProcess);
				}
				catch (Exception exception)
				{
					HandleProcessException(new VpnAuthenticationException(Strings.OPENVPN_AUTHENTICATION_NOT_SENT, exception));
				}
			});
		}

		/// <summary>
		/// It kills the process and waits up to 5 s; any error, such as the process having already
		/// exited, is ignored. The event is then signalled and the status becomes Disconnected
		/// either way.
		/// </summary>
		public void StopOpenVpnClient()
		{
			if (_OpenVpnProcess == null) return;

			try
			{
				if (_OpenVpnProcess.Handle != IntPtr.Zero)
				{
					if (!_OpenVpnProcess.HasExited)
					{
						_OpenVpnProcess.Kill();
						_OpenVpnProcess.WaitForExit(5000);
						if (_OpenVpnBandwidthPollingTimer?.Enabled == true)
						{
							_OpenVpnBandwidthPollingTimer?.Stop();
						}
					}
				}
			}
			catch
			{
				//Ignored
			}
			// Clearing the process first makes HandleProcessStdOut ignore later lines.
			_OpenVpnProcess = null;

			_ConnectingEvent.Set();
			Status = VpnConnectionStatus.Disconnected;
		}

		/// <summary>
		/// Order matters: the exception is stored before stopping, so listeners reading Exception
		/// on the Disconnected event already see it, and Exception is the last status set. If no
		/// process was started, the stop returns early and the status goes straight to Exception.
		/// </summary>
		private void HandleProcessException(Exception exception)
		{
			try
			{
				using (FileStream logFileStream = new FileStream(Path.Combine(_OpenVpnDirectory, _OpenVpnLogFileName), FileMode.Append, FileAccess.Write))
				{
					using (StreamWriter logFileStreamWriter = new StreamWriter(logFileStream))
					{
						logFileStreamWriter.WriteLine("FATAL EXCEPTION: " + exception.Message);
					}
				}
			}
			catch (Exception)
			{
			}

			_Exception = exception;
			StopOpenVpnClient();
			Status = VpnConnectionStatus.Exception;
		}

		/// <summary>
		/// This is called per line on the process's asynchronous reader thread; null Data means
		/// stdout has closed.
		/// </summary>
		private void HandleProcessStdOut(object sender, DataReceivedEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Data))
			{
				try
				{
					using (FileStream logFileStream = new FileStream(Path.Combine(_OpenVpnDirectory, _OpenVpnLogFileName), FileMode.Append, FileAccess.Write))
					{
						using (StreamWriter logFileStreamWriter = new StreamWriter(logFileStream))
						{
							logFileStreamWriter.WriteLine(e.Data);
						}
					}
				}
				catch (Exception)
				{
				}
			}

			// After a stop, remaining lines are still logged but not acted on.
			if (_OpenVpnProcess == null) return;

			if (e.Data == null)
			{
				// If stdout closes while Connected, the client is stopped and the status becomes
				// Disconnected; in any other status the close is ignored.
				if (Status == VpnConnectionStatus.Connected)
				{
					StopOpenVpnClient();
				}
			}
			else
			{
				// The error check must come first because ERROR_STRING contains SUCCESS_STRING, so
				// "Initialization Sequence Completed With Errors" must not count as success.
				if (e.Data.Contains(CONFIG_ERROR_STRING) || e.Data.Contains(EXITED_STRING) || e.Data.Contains(ERROR_STRING) || e.Data.Contains(TLS_ERROR_STRING) || e.Data.Contains(ROUTE_ADD_ERROR))
				{
					HandleProcessException(new VpnException(Strings.OPENVPN_ERROR_UNSPECIFIC));
				}
				else if (e.Data.Contains(SUCCESS_STRING))
				{
					Status = VpnConnectionStatus.Connected;
					_ConnectingEvent.Set();
				}
				else if (e.Data.Contains(AUTH_FAILURE_STRING))
				{
					HandleProcessException(new VpnAuthenticationException(Strings.AUTHENTICATION_INVALID_CREDENTIALS));
				}
				else if (e.Data.Contains(RECONNECT_STRING))
				{
					// The stop sets Disconnected; then the reconnect exception is recorded and the
					// status becomes Exception.
					StopOpenVpnClient();
					_Exception = new OpenVpnReconnectStringReceivedException(Strings.OPENVPN_RECONNECT_STRING_RECEIVED);
					Status = VpnConnectionStatus.Exception;
				}

				// This chain is checked independently of the one above, so a line can match a
				// marker from each.
				if (e.Data.Contains(CONNECTING_STATUS_CONNECTION_INITIATED))
				{
					Status = VpnConnectionStatus.InitiatingConnection;
				}
				else if (e.Data.Contains(CONNECTING_STATUS_INITIATING_VPN))
				{
					Status = VpnConnectionStatus.InitiatingVpn;
				}
				else if (e.Data.Contains(OPENVPN_TAP_READ_ERROR))
				{
					StopOpenVpnClient();
				}
			}
		}

		/// <summary>
		/// This scans stderr through ByteByByteReader, checking the accumulated text for the
		/// username and password prompts. Reset after each answer stops a prompt from matching
		/// again. The loop ends when both are sent, stderr ends, or the reader returns null.
		/// </summary>
		private void HandleProcessAuthentication(Process process)
		{
			var standardError = process.StandardError;
			var standardInput = process.StandardInput;
			bool userNameSent = false;
			bool passwordSent = false;

			ByteByByteReader reader = new ByteByByteReader(standardError);

			while (!standardError.EndOfStream && (!userNameSent || !passwordSent))
			{
				string StreamString = reader.ReadOneByteAndReturnWholeString();

				if (StreamString == null)
				{
					// A null return exits without reporting unsent credentials.
					return;
				}

				if (StreamString.Contains("Enter Auth Username:"))
				{
					standardInput.WriteLine(_Credentials.UserName);
					userNameSent = true;

					reader.Reset();
				}
				else if (StreamString.Contains("Enter Auth Password:"))
				{
					standardInput.WriteLine(_Credentials.Password);
					passwordSent = true;

					reader.Reset();
				}
			}

			// For example, if only the username was sent before stderr ended, this stops the
			// process and sets the Exception status.
			if (userNameSent == false || passwordSent == false)
			{
				HandleProcessException(new VpnAuthenticationException(Strings.OPENVPN_AUTHENTICATION_NOT_SENT));
			}
		}
	}
}
