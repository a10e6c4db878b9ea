/*
 * Presents the visible cities from ServerProviderService as a filterable, sortable WPF collection
 * view, and throttles manual refreshes from the API. Cities are flattened out of the service's
 * countries, hidden ones are dropped, and the result is wrapped in a ListCollectionView whose
 * Filter is FilterCity and whose CustomSort is this object. Each time the service raises
 * DataRefreshed, the view is rebuilt from the new data. Typing in CurrentFilter re-filters after a
 * 250 ms delay, while changing the sort re-sorts at once. The refresh command calls the API and
 * then keeps CanRefresh false for five minutes through a DispatcherTimer.
 */
namespace CyviNor.Client.ViewModel.Element {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using Microsoft.Win32;
    using GalaSoft.MvvmLight.CommandWpf;
    using CyviNor.Client.Services;
    using CyviNor.Client.Utils;
    using ZALNEVEL.Data.Entity;
    using System.Windows.Threading;
    using GalaSoft.MvvmLight.Messaging;
    
    
    /// <summary>
    /// Implements IComparer so the view can use this instance as its CustomSort, reading
    /// CurrentSort and SortDescending on every comparison.
    /// </summary>
    public class ServerListViewModel : VpnViewModelBase, System.Collections.IComparer {
        
        private string currentFilter;
        
        private ServerListViewModel.ServerSortType currentSort;
        
        /// <summary>
        /// Wraps View.Refresh so that bursts of filter changes result in a single re-filter; it is
        /// replaced whenever the view is rebuilt.
        /// </summary>
        private CyviNor.Client.Utils.DeferredAction deferredRefresh;
        
        private CyviNor.Client.Services.ServerProviderService serverProviderService;
        
        private CyviNor.Client.Services.UserProviderService userProviderService;
        
        private bool sortDescending;
        
        /// <summary>
        /// Null until the first Refresh; while it is enabled, CanRefresh reports false.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer refreshTimer;
        
        private System.Windows.Input.ICommand refreshCommand;
        
        private System.Windows.Data.ListCollectionView view;
        
        public System.Windows.Input.ICommand RefreshCommand {
            get {
                return this.refreshCommand;
            }
            set {
                this.refreshCommand = value;
            }
        }
        
        public bool CanRefresh {
            get {
                if (((this.refreshTimer == null) 
                            || (this.refreshTimer.IsEnabled == false))) {
                    return true;
                }
                else {
                    return false;
                }
            }
        }
        
        public ServerListViewModel(CyviNor.Client.Services.IVpnService vpnService, CyviNor.Client.Services.ServerProviderService serverProviderService, CyviNor.Client.Services.UserProviderService userProviderService) : 
                base(vpnService) {
            this.serverProviderService = serverProviderService;
            this.userProviderService = userProviderService;
            serverProviderService.DataRefreshed += this.OnDataRefreshed;
              // Snapshots the visible cities into a new list, so the view only changes when
              // OnDataRefreshed builds it again.
              this.View = CollectionViewSource.GetDefaultView(this.serverProviderService.Countries.SelectMany(x => x.Cities.Where(c => !c.IsHidden)).ToList()) as ListCollectionView;
            if ((this.View != null)) {
                  this.View.Filter = this.FilterCity;
                this.View.CustomSort = this;
                // Created only when the cast to ListCollectionView succeeds; otherwise
                // CurrentFilter skips the refresh through the null-conditional call.
                this.deferredRefresh = Client.Utils.DeferredAction.Create(new System.Action(this.View.Refresh));
            }
            this.RefreshCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(new System.Action(this.Refresh));
        }
        
        /// <summary>
        /// Starts the API refresh for the current user, then starts a five-minute timer whose tick
        /// switches CanRefresh back to true. Each call creates a new timer.
        /// </summary>
        private void Refresh() {
            this.serverProviderService.RefreshFromApi(this.userProviderService.User);
            this.refreshTimer = new System.Windows.Threading.DispatcherTimer();
            this.refreshTimer.Interval = System.TimeSpan.FromMinutes(5D);
            this.refreshTimer.Tick += new System.EventHandler(this.OnRefreshTimerTick);
            this.refreshTimer.Start();
            this.RaisePropertyChanged(nameof(CanRefresh));
        }
        
        /// <summary>
        /// Because the service's data has changed, the old list snapshot is stale, so the view,
        /// filter, sort and deferred refresh are all set up again.
        /// </summary>
        private void OnDataRefreshed(object sender, System.EventArgs e) {
              this.View = CollectionViewSource.GetDefaultView(this.serverProviderService.Countries.SelectMany(x => x.Cities.Where(c => !c.IsHidden)).ToList()) as ListCollectionView;
            if ((this.View != null)) {
                  this.View.Filter = this.FilterCity;
                this.View.CustomSort = this;
                this.deferredRefresh = Client.Utils.DeferredAction.Create(new System.Action(this.View.Refresh));
            }
        }
        
        public string CurrentFilter {
            get {
                return this.currentFilter;
            }
            set {
                if ((this.currentFilter == value)) {
                    return;
                }
                this.currentFilter = value;
                this.RaisePropertyChanged(nameof(CurrentFilter));
                // Restarts a 250 ms delay on each change, so typing "berlin" quickly re-filters
                // once rather than six times.
                this.deferredRefresh?.Defer(TimeSpan.FromMilliseconds(250));
            }
        }
        
        public ServerListViewModel.ServerSortType CurrentSort {
            get {
                return this.currentSort;
            }
            set {
                if ((this.currentSort == value)) {
                    return;
                }
                this.currentSort = value;
                this.RaisePropertyChanged(nameof(CurrentSort));
                // Clearing and then reassigning the same comparer makes the view re-sort using the
                // new CurrentSort.
                this.View.CustomSort = null;
                this.View.CustomSort = this;
                this.View.Refresh();
            }
        }
        
        public bool SortDescending {
            get {
                return this.sortDescending;
            }
            set {
                // Unlike CurrentSort, this has no equality check and raises no property change, so
                // every assignment re-sorts the view.
                this.sortDescending = value;
                this.View.CustomSort = null;
                this.View.CustomSort = this;
                this.View.Refresh();
            }
        }
        
        /// <summary>
        /// Builds a new list of all four enum members on each read, for binding as sort choices.
        /// </summary>
        public System.Collections.Generic.List<ServerListViewModel.ServerSortType> SortTypes {
            get {
                  return System.Enum.GetValues(typeof(ServerSortType)).Cast<ServerSortType>().ToList();
            }
        }
        
        public System.Windows.Data.ListCollectionView View {
            get {
                return this.view;
            }
            set {
                this.view = value;
                this.RaisePropertyChanged(nameof(View));
            }
        }
        
        private System.Func<ZALNEVEL.Data.Entity.City, System.IComparable> GetSortKeySelector() {
            return new System.Func<ZALNEVEL.Data.Entity.City, System.IComparable>(this.GetSortKey);
        }
        
        /// <summary>
        /// Descending order swaps the arguments. If the first key is null the result is 1, so that
        /// item is placed after the other. Any pair that are not both City objects compare as
        /// equal.
        /// </summary>
        public int Compare(object x, object y) {
            if (((x is City) 
                        && (y is City))) {
                if (this.SortDescending) {
                    return (GetSortKeySelector()((y as City))?.CompareTo(GetSortKeySelector()((x as City))) ?? 1);
                }
                return (GetSortKeySelector()((x as City))?.CompareTo(GetSortKeySelector()((y as City))) ?? 1);
            }
            return 0;
        }
        
        /// <summary>
        /// A blank filter lets every city through. Country and city names match case-insensitively,
        /// so "ber" matches "Berlin", but Prefix uses Contains, which is case-sensitive.
        /// </summary>
        private bool FilterCity(object item) {
            City city = item as City;
            if (string.IsNullOrWhiteSpace(this.CurrentFilter)) {
                return true;
            }
            if ((city.Country.Name.IndexOf(this.CurrentFilter, StringComparison.OrdinalIgnoreCase) >= 0)) {
                return true;
            }
            if ((city.Name.IndexOf(this.CurrentFilter, StringComparison.OrdinalIgnoreCase) >= 0)) {
                return true;
            }
            if (city.Prefix.Contains(this.CurrentFilter)) {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Stops the throttle timer and tells bindings that manual refresh is available again.
        /// </summary>
        private void OnRefreshTimerTick(object sender, System.EventArgs e) {
            this.refreshTimer.Stop();
            this.refreshTimer.IsEnabled = false;
            this.RaisePropertyChanged(nameof(CanRefresh));
        }
        
        /// <summary>
        /// The key is boxed as IComparable, and Compare calls CompareTo on it with the other city's
        /// key of the same type.
        /// </summary>
        private System.IComparable GetSortKey(ZALNEVEL.Data.Entity.City city) {
            ServerListViewModel.ServerSortType sortType = this.CurrentSort;
            switch (sortType) {
                case ServerSortType.COUNTRY:
                    return city.Country.Name;
                case ServerSortType.LOAD:
                    return city.Servers.Average(s => s.Capacity);
                case ServerSortType.FAVORITE:
                    return city.IsFavorite;
                case ServerSortType.PING:
                    // A city with no ping result gets int.MaxValue, so it sorts after every
                    // measured city in ascending order.
                    return (city.PingResponseTime ?? int.MaxValue);
                default:
                    // Every declared member has its own case, so this name sort is reached only by
                    // values outside the four.
                    return city.Name;
            }
        }
        
        /// <summary>
        /// The Description attributes supply display text for each option. COUNTRY is the zero
        /// value, so it is the initial sort.
        /// </summary>
        public enum ServerSortType {
            
            [System.ComponentModel.DescriptionAttribute("Country")]
            COUNTRY,
            
            [System.ComponentModel.DescriptionAttribute("Response Time")]
            PING,
            
            [System.ComponentModel.DescriptionAttribute("Load")]
            LOAD,
            
            [System.ComponentModel.DescriptionAttribute("Favorited")]
            FAVORITE,
        }
    }
}
