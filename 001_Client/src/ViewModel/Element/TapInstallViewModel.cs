/*
 * Reinstalls the TAP network driver from the bundled Driver folder and reports the outcome. A
 * progress modal covers the background work, and the continuation dismisses it and shows the
 * result.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using CyviNor.Client.Resources;
using CyviNor.Client.Utils;
using CyviNor.Client.Utils.Modal;
using ZALNEVEL.Network;
using ZALNEVEL.Network.Drivers;

namespace CyviNor.Client.ViewModel.Element {
	public class TapInstallViewModel : ViewModelBase {
		public ICommand InstallCommand { get; set; }

		public TapInstallViewModel() {
			InstallCommand = new RelayCommand(
				() => Install(),
				() => true
			);
		}

		public void Install() {
			// Only an OS version string beginning with "10." gets the tap920 folder. Any other
			// version falls back to tap901.
			string driverVersionPath = ( Environment.OSVersion.Version.ToString().StartsWith( "10." ) ) ? "tap920" : "tap901";

			ModalPresenter.PresentProgressModal( Strings.PROGRESS_INSTALLING_DRIVER );

			Task.Run( () => {
				// Example: on 64-bit Windows 10 this resolves to BaseDirectory\Driver\tap920\x64.
				var dir = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Driver", driverVersionPath, Environment.Is64BitOperatingSystem ? "x64" : "x86" );
				var manager = new TapManager( dir, "OemVista.inf", "tap0901", VpnConstant.ADAPTER_NAME);
				manager.Uninstall();
				// The old driver is removed and a 1.5 second pause passes before installing again.
				Thread.Sleep( 1500 );
				return manager.Install();
			}, CancellationToken.None ).ContinueWith( task => {
				ModalPresenter.DismissCurrentModal();
				// Exception is checked first, so Result is never read on a faulted task. Success
				// also requires a supported TAP device to be visible afterwards.
				if ( task.Exception != null || ! task.Result || NetworkInterface.GetAllNetworkInterfaces().GetSupportedTapDevice() == null ) {
					MessageBox.Show( Strings.TAP_INSTALL_FAIL, Strings.ERROR, MessageBoxButton.OK, MessageBoxImage.Hand );
				} else {
					MessageBox.Show( Strings.TAP_INSTALL_SUCCESS, Strings.SUCCESS, MessageBoxButton.OK, MessageBoxImage.Asterisk );
				}
			}, TaskScheduler.FromCurrentSynchronizationContext() );
		}
	}
}
