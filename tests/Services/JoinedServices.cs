using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using CyviNor.Client.Configuration;
using CyviNor.Client.JotSettings;
using ApplicationSettings = CyviNor.Client.Configuration.ApplicationSettings;
using CyviNor.Client.Services;
using CyviNor.Client.Utils;
using GalaSoft.MvvmLight.Ioc;
using Jot;
using Jot.Storage;

namespace CyviNor.Tests.Services
{
	/// <summary>
	/// The client's services joined the way App.OnStartup joins them (SimpleIoc.Default, once per test run), with the
	/// application data in a temporary folder and every outside address pointed at the account service stand-in.
	/// Tests join [Collection("AccountService")], whose fixture points the API at the stand-in first.
	/// </summary>
	internal static class JoinedServices
	{
		private static readonly object Lock = new object();
		private static bool _joined;

		public static TrackingConfiguration Tracking { get; private set; }

		/// <summary>The UI thread's context that Execute posts to (App.OnStartup initializes it): here it holds the work until a test pumps it.</summary>
		public static readonly UiContext Ui = new UiContext();

		/// <summary>The services continue on the caller's SynchronizationContext (the UI's in the program): call before them.</summary>
		public static void InstallContext() => SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

		/// <summary>Joins the services once; the calling thread becomes the UI thread, whose posted work waits in <see cref="Ui"/>.</summary>
		public static void Join(string standInUrl)
		{
			// Ui must be current when Execute initializes so that it captures Ui. InstallContext
			// then replaces it, so a test's awaits continue on the thread pool instead of waiting
			// in Ui until pumped. This runs on every call because the context is per thread.
			SynchronizationContext.SetSynchronizationContext(Ui);
			Execute.InitializeWithCurrentContext();
			InstallContext();
			lock (Lock)
			{
				// SimpleIoc.Default lives for the whole process, and registering the same type
				// twice would fail, so only the first caller registers.
				if (_joined)
					return;
				_joined = true;

				// A fresh folder per run, set before the state tracker reads it, so no stored
				// settings carry over from earlier runs or from the user's own.
				SettingsUtil.ApplicationDataDirectory = Path.Combine(Path.GetTempPath(), "cyvinor-appdata-" + Guid.NewGuid().ToString("N"));
				ApplicationSettings.Instance.IpLookupUrl = standInUrl + "ip";
				// The connectivity probe, the ping address and the ping domain are all local, so
				// connectivity checks need no outside network.
				ApplicationSettings.Instance.ConnectivityProbeUrl = standInUrl;
				ApplicationSettings.Instance.ConnectivityPingAddress = "127.0.0.1";
				ApplicationSettings.Instance.PingDomain = ".localhost";

				// App.OnStartup, from the state tracker to the blocker.
				var stateTracker = new StateTracker { StoreFactory = new JsonFileStoreFactory(SettingsUtil.ApplicationDataDirectory) };
				var appSettings = new CyviNor.Client.JotSettings.ApplicationSettings();
				var configuration = stateTracker.Configure(appSettings);
				SimpleIoc.Default.Register(() => configuration);
				// Apply loads the stored values before any service resolves the settings. The
				// factory below reads AuthenticationSettings only when first asked.
				configuration.Apply();
				SimpleIoc.Default.Register(() => appSettings.AuthenticationSettings);
				Tracking = configuration;

				SimpleIoc.Default.Register<ServerProviderService>();
				SimpleIoc.Default.Register<UserProviderService>();
				SimpleIoc.Default.Register<ISettingsProviderService, SettingsProviderService>();
				SimpleIoc.Default.Register<INetworkInfoService, NetworkInfoService>();
				SimpleIoc.Default.Register<NetworkConnectivityService>();
				SimpleIoc.Default.Register<IBandwidthMonitorService, BandwidthMonitorService>();
				SimpleIoc.Default.Register<IVpnService, VpnService>();
				SimpleIoc.Default.Register<IBlockerService, FFPBlockerService>();
			}
		}

		public static T Get<T>() => SimpleIoc.Default.GetInstance<T>();

		public static AuthenticationSettings Authentication => Get<AuthenticationSettings>();
	}

	/// <summary>
	/// Only Post is queued; Send still runs inline. Posted work runs only when a test calls Pump,
	/// and then on the pumping thread.
	/// </summary>
	internal sealed class UiContext : SynchronizationContext
	{
		private readonly ConcurrentQueue<(SendOrPostCallback Work, object State)> _posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

		public override void Post(SendOrPostCallback work, object state) => _posted.Enqueue((work, state));

		/// <summary>Runs what was posted, in order, as the UI thread's message loop does.</summary>
		public void Pump()
		{
			// Work posted while pumping runs in the same Pump, because the loop checks the queue
			// again.
			while (_posted.TryDequeue(out var posted))
				posted.Work(posted.State);
		}
	}
}
