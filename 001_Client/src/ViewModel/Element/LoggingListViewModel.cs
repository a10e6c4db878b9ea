/*
 * Keeps a live, bounded list of log events for display and offers commands that copy them or open
 * the log files on disk. The list starts from MemoryEventTarget.UnhandledLogs and then grows
 * through the EventReceived event of every MemoryEventTarget in the current NLog configuration.
 * The list is only changed inside the UI-thread callback below.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyviNor.Client.Resources;
using CyviNor.Client.Utils;
using NLog;

namespace CyviNor.Client.ViewModel.Element {
	public class LoggingListViewModel : ViewModelBase {
		public ObservableCollection<LogEventInfo> LogCollection { get; set; }
		public ICommand CopyToClipboatdCommand { get; internal set; }
		public ICommand OpenOpenVpnLogs { get; internal set; }
		public ICommand OpenApplicationLogsCommand { get; internal set; }

		public LoggingListViewModel() {
			LogCollection = new ObservableCollection<LogEventInfo>( MemoryEventTarget.UnhandledLogs );

			// Only targets present in the configuration at construction time are subscribed to.
			foreach ( var target in LogManager.Configuration.AllTargets.OfType<MemoryEventTarget>() ) {
				target.EventReceived += OnMemoryEventTargetReceivedLogEvent;
			}

			CopyToClipboatdCommand = new RelayCommand(
				() => CopySelectedLogsToClipboard(),
				() => true
			);

			OpenOpenVpnLogs = new RelayCommand(
				() => {
					// The path is resolved under the application base directory, for example
					// BaseDirectory\<OPENVPN_FOLDER_NAME>\<OPENVPN_LOG_FILE>.
					var path = System.IO.Path.Combine( AppDomain.CurrentDomain.BaseDirectory, Strings.OPENVPN_FOLDER_NAME, Strings.OPENVPN_LOG_FILE );
					if ( System.IO.File.Exists( path ) ) {
						// The file path itself is handed to Process.Start, so it opens with
						// whatever program the shell associates with it.
						Process.Start( path );
					} else {
						MessageBox.Show( Strings.ERROR_LOG_FILE_NOT_FOUND, Strings.ERROR, MessageBoxButton.OK, MessageBoxImage.Hand );
					}
				},
				() => true
			);

			OpenApplicationLogsCommand = new RelayCommand(
				() => {
					var path = System.IO.Path.Combine( AppDomain.CurrentDomain.BaseDirectory, Strings.LOG_FILE );
					if ( System.IO.File.Exists( path ) ) {
						Process.Start( path );
					} else {
						MessageBox.Show( Strings.ERROR_LOG_FILE_NOT_FOUND, Strings.ERROR, MessageBoxButton.OK, MessageBoxImage.Hand );
					}
				},
				() => true
			);
		}

		private void OnMemoryEventTargetReceivedLogEvent( LogEventInfo message ) {
			Execute.PostToUIThread( () => {
				// Once the list holds 1000 or more entries, each new event first drops the oldest
				// one. A list that starts at or under 1000 therefore never grows past 1000.
				if ( LogCollection.Count >= 1000 ) {
					LogCollection.RemoveAt( 0 );
				}

				LogCollection.Add( message );
			} );
		}

		private void CopySelectedLogsToClipboard() {
			// The snapshot is the whole collection, so the filter below keeps every entry. Each
			// log is written in collection order as its ToString text, one per line.
			var selected = LogCollection.ToList();
			var lines = new System.Text.StringBuilder();
			foreach ( var log in LogCollection.Where( s => selected.Contains( s ) ) ) {
				lines.AppendLine( log.ToString() );
			}
			try {
				Clipboard.SetData( DataFormats.Text, lines.ToString() );
			} catch ( Exception ) {
				MessageBox.Show( Strings.ERROR_COPY_LOGS_TO_CLIPBOARD, Strings.ERROR, MessageBoxButton.OK, MessageBoxImage.Hand );
			}
		}
	}
}
