/*
 * Exposes the flat list of all cities from the server provider and tracks the selected map
 * pushpin. From that pushpin it derives the city with the lowest ping. Cities is rebuilt on each
 * read, and a DataRefreshed event only signals that bindings should read it again.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using CyviNor.Client.Command;
using CyviNor.Client.Resources;
using CyviNor.Client.Services;
using CyviNor.Client.Utils;
using CyviNor.Client.Utils.Modal;
using ZALNEVEL.Data.Entity;

namespace CyviNor.Client.ViewModel.Element {
	public class ServerMapViewModel : VpnViewModelBase {

		public Map.CityPushpin SelectedPin {
			get { return selectedPushpin; }
			set {
				if ( selectedPushpin == value ) {
					return;
				}

				selectedPushpin = value;

				// Clearing the selection leaves BestCity as it was.
				if ( selectedPushpin != null ) {
					// Content must be an IList<object> of CityPushpin items, each wrapping one
					// City. If Content is null, BestCity becomes null. An empty list makes First
					// throw. For pings of 40, 25 and 60 ms, the city with 25 is chosen.
					BestCity = ( (IList<object>)value?.Content )?.Cast< Map.CityPushpin >().Select( x => x.City ).OrderBy( x => x.PingResponseTime ).First();
				}

				RaisePropertyChanged( nameof( SelectedPin ) );
			}
		}

		public City BestCity {
			get { return bestCity; }
			set {
				// Compared by reference, so an equal but distinct City instance still raises a
				// change.
				if ( ReferenceEquals( value, bestCity ) ) {
					return;
				}

				bestCity = value;
				RaisePropertyChanged( nameof( BestCity ) );
			}
		}
		
		public List< City > Cities => serverProviderService.Countries.SelectMany( x => x.Cities ).ToList();

		private ServerProviderService serverProviderService;

		public ServerMapViewModel(ServerProviderService serverProviderService, IVpnService vpnService) : base(vpnService) {
			this.serverProviderService = serverProviderService;
			serverProviderService.DataRefreshed += OnServerProviderRefreshedData;
		}

		private void OnServerProviderRefreshedData(object sender, System.EventArgs e) {
			RaisePropertyChanged( nameof( Cities ) );
		}

		private Map.CityPushpin selectedPushpin;
		private City bestCity;
	}
}
