/*
 * Keeps an observable in-memory tree of countries, cities, servers and server configurations in
 * step with a remote API, a per-user settings database and ping measurements. ReadFromDb loads the
 * user's database (copying a template file first when none exists), and RefreshFromApi fetches a
 * fresh list. Both merge the result into Countries through ProcessApiResult and then raise
 * DataLoaded and DataRefreshed. CommitToDb rewrites the database from the current tree, and
 * Dispose calls it for the user remembered by ReadFromDb. The public async methods run their
 * continuations via TaskScheduler.FromCurrentSynchronizationContext, which throws when the calling
 * thread has no synchronization context, so they must be called from one that does.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using BatchedObservableCollection.Batch;
using CyviNor.Client.Base;
using CyviNor.Client.Resources;
using CyviNor.Client.Utils;
using NLog;
using ZALNEVEL.Api;
using ZALNEVEL.Data.Context;
using ZALNEVEL.Data.Entity;

namespace CyviNor.Client.Services
{
	public class ServerProviderService : NotifyPropertyBase, IDisposable
	{
		#region Fields

		private BatchedObservableCollection<Country> _countries;
		/// <summary>
		/// Set only by ReadFromDb; Dispose commits to the database only when this is non-null.
		/// </summary>
		private User _user;
		private Country _selectedCountry;
		private City _selectedCity;
		private Server _selectedServer;
		private readonly Logger _log;
		private readonly ApiClient _apiClient;
		private readonly NetworkConnectivityService _connectivityService;

		#endregion

		#region Properties

		public BatchedObservableCollection<Country> Countries
		{
			get => _countries;
			set => _countries = value;
		}

		public Country SelectedCountry
		{
			// With nothing chosen, this falls back to the first country, and to null while
			// Countries is empty; assigning null restores the fallback.
			get => _selectedCountry == null
				? Countries.FirstOrDefault()
				: _selectedCountry;

			set
			{
				_selectedCountry = value;
				RaisePropertyChanged(nameof(SelectedCountry));
			}
		}

		public City SelectedCity
		{
			get => _selectedCity;
			set
			{
				_selectedCity = value;
				RaisePropertyChanged(nameof(SelectedCity));
			}
		}

		public Server SelectedServer
		{
			get => _selectedServer;
			set
			{
				_selectedServer = value;
				RaisePropertyChanged(nameof(SelectedServer));
			}
		}

		#endregion

		#region Constructor

		/// <param name="networkConnectivityService"></param>
		public ServerProviderService(NetworkConnectivityService networkConnectivityService)
		{
			_log = LogManager.GetLogger("");
			_apiClient = new ApiClient(ApiProviderType.CyviNorVpn);
			_connectivityService = networkConnectivityService;
			Countries = new BatchedObservableCollection<Country>();
		}
		#endregion

		#region Methods

		public Task RefreshFromApi(User user)
		{
			_log.Debug("Fetching countries, cities, and servers from CyviNor REST API.");

			// The async lambda makes Task.Run return the unwrapped list, which the continuation
			// below reads as task.Result.
			return Task.Run(async () =>
			{
				// The API client reports its result through an event, so the handler stores the
				// arguments and signals this event, which is waited on for up to 30 seconds.
				var responseSet = new ManualResetEventSlim(false);
				ServerListResponseEventArgs responseArgs = null;

				void HandleServerListResponse(object sender, ServerListResponseEventArgs args)
				{
					responseArgs = args;
					responseSet.Set();
				}

				// Subscribed before FetchServerList is called so a response raised during that
				// call is not missed; it is unsubscribed on both the success and the failure path.
				_apiClient.ServerListResponse += HandleServerListResponse;

				try
				{
					await _apiClient.FetchServerList(GetSignatureDictionary(user));
					responseSet.Wait(TimeSpan.FromSeconds(30));
					_apiClient.ServerListResponse -= HandleServerListResponse;
				}
				catch (Exception)
				{
					_apiClient.ServerListResponse -= HandleServerListResponse;
					throw;
				}

				// A timed-out wait leaves responseArgs null and ends up here.
				if (responseArgs == null)
					throw new ApiInvalidResponseException(Strings.EXCEPTION_API_NULL_RESPONSE);

				// Raise the exception if there was one.
				if (responseArgs.Exception != null)
					throw responseArgs.Exception;

				// Update local cache
				return responseArgs.Countries;
			}).ContinueWith(task =>
			{
				// Failures are logged and turned into a false result rather than rethrown, so the
				// returned task itself completes normally.
				if (task.IsFaulted || task.IsCanceled)
				{
					_log.Warn(task.Exception?.GetBaseException(), "Couldn't fetch country information from CyviNor API.");
					return false;
				}

				_log.Info("Fetched country information from CyviNor API.");
				// Read before the merge, so DataLoaded fires only when the list was empty before
				// this refresh.
				var firstRun = Countries.Count == 0;
				var countries = task.Result;

				if (countries == null || countries.Count == 0)
				{
					_log.Warn("No countries were returned from API, continuing.");
					return false;
				}

				try
				{
					ProcessApiResult(countries);
				}
				catch
				{
					// Unlike the merge, this path also adds countries marked hidden.
					_log.Warn("Failed to perform in-memory merge, falling back to clear/add.");
					Countries.Clear();

					foreach (var country in countries)
						Countries.Add(country);
				}

				if (firstRun)
					DataLoaded?.Invoke(this, EventArgs.Empty);

				DataRefreshed?.Invoke(this, EventArgs.Empty);

				return true;
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private void ProcessApiResult(List<Country> countries)
		{
			// Except relies on Country equality, so 'deleted' means local entries with no equal
			// entry in the new list; hidden incoming countries are appended so their local equals
			// get removed too. Example: local {A, B, C}, incoming {B, C hidden, D}: A and C are
			// removed, B is merged and D is added, leaving {B, D}.
			var deleted = Countries.Except(countries).ToList();

			deleted = deleted.Concat(countries.Where(x => x.IsHidden)).ToList();

			if (deleted.Count > 0)
			{
				_log.Trace("Processing {0} deleted records from API.", deleted.Count);
				foreach (var country in deleted)
				{
					_log.Trace(" - {0}", country.Name);
					Countries.Remove(country);
				}
			}

			// This will update only the items that have changed.
			var additions = new List<Country>();

			foreach (var country in countries.Where(x => !x.IsHidden))
			{
				// A linear search for each incoming country, so the cost grows with local count
				// times incoming count.
				var current = Countries.FirstOrDefault(x => x.Equals(country));
				if (current == null)
				{
					additions.Add(country);
					continue;
				}

				// Merge all records (slow).
				current.Merge(country);
			}

			if (additions.Count > 0)
			{
				foreach (var country in additions)
					Countries.Add(country);
			}
		}

		/// <summary>
		/// Also remembers the user, which enables the commit in Dispose.
		/// </summary>
		public Task ReadFromDb(User user)
		{
			_user = user;
			_log.Info("Copying settings database from template and loading data from it.");

			var task = Task.Run(() =>
			{
				if (!File.Exists(SettingsUtil.GetUserSettingsFilePath(user.Username)))
				{
					_log.Info("No settings database exists for this user. Creating from template (if such a template exists).");
					CopyDefaultDatabase(user);
				}
				using (var dbContext = new VpnContext(SettingsUtil.GetUserSettingsConnectionString(user.Username)))
				{
					// The whole tree is loaded eagerly before the context is disposed at the end
					// of the using block, so the returned countries already carry their cities,
					// servers and configurations.
					return dbContext.Countries.Include(VpnContextExtension.CityInclude).Include(VpnContextExtension.ServerInclude).Include(VpnContextExtension.ServerConfigurationInclude).ToList();
				}
			}).ContinueWith(t =>
			{
				if (!t.IsFaulted && !t.IsCanceled)
				{
					_log.Info("Settings database loaded from disk, merging database info into view.");
					// Update local cache
					Countries?.Clear();
					ProcessApiResult(t.Result);
				}
				else
				{
					if (t.IsFaulted)
					{
						_log.Error(t.Exception?.GetBaseException(), "Couldn't load data from settings database.");
						// A fault is rethrown from the continuation, so the returned task faults;
						// a canceled load returns false and raises no events.
						if (t.Exception?.InnerException != null)
							throw t.Exception?.GetBaseException();

						throw new Exception(Strings.UNKNOWN_VPN_ERROR);
					}

					return false;
				}

				DataLoaded?.Invoke(this, EventArgs.Empty);
				DataRefreshed?.Invoke(this, EventArgs.Empty);

				return true;
			}, TaskScheduler.FromCurrentSynchronizationContext());

			task.ConfigureAwait(true);

			return task;
		}

		public void CopyDefaultDatabase(User user)
		{
			// Creates the user's folder first, then copies the template over any existing file.
			Directory.CreateDirectory(Path.GetDirectoryName(SettingsUtil.GetUserSettingsFilePath(user.Username)));
			File.Copy(SettingsUtil.DefaultServerSettingsFilePath, SettingsUtil.GetUserSettingsFilePath(user.Username), true);
		}

		public Task CommitToDb(User user)
		{
			return Task.Run(() =>
			{
				// Without this guard, an empty list would wipe every table below.
				if (Countries.Count <= 0)
				{
					_log.Warn("Settings database exists, but there are no countries fetched from API. Aborting settings commit.");
					return;
				}
				using (var db = new VpnContext(SettingsUtil.GetUserSettingsConnectionString(user.Username)))
				using (var transaction = db.Database.BeginTransaction())
				{
					_log.Info("Updating countries, cities and servers in database.");

					// The tree is flattened so each level is added to its own set explicitly.
					var cities = Countries.SelectMany(x => x.Cities).ToList();
					var servers = cities.SelectMany(x => x.Servers).ToList();
					var serverConfigurations = servers.SelectMany(x => x.ServerConfigurations).ToList();

					// This raw delete runs inside the transaction begun above, so it is undone if
					// the inserts fail.
					db.Database.ExecuteSqlCommand("DELETE FROM [Country]; DELETE FROM [City]; DELETE FROM [Server]; DELETE FROM [ServerConfiguration]");

					try
					{
						db.ServerConfigurations.AddRange(serverConfigurations);
						db.Servers.AddRange(servers);
						db.Cities.AddRange(cities);
						db.Countries.AddRange(Countries);

						db.SaveChanges();
						transaction.Commit();
						_log.Info("Database committed.");
					}
					catch (Exception exception)
					{
						// Failure is only logged; the transaction is disposed uncommitted, so the
						// deletes roll back, and DataStored is still raised below.
						_log.Warn(exception, "Error committing database.");
					}
				}

				DataStored?.Invoke(this, EventArgs.Empty);
			});
		}

		public Task PingAllPops()
		{
			var task = Task.Run(async () =>
			{
				// First pings each country's first city, then every city ranked by average server
				// capacity, where a missing capacity counts as 0 and a city with no servers
				// averages 0. Example: capacities 10, null and 30 average 13.33. Cities that
				// already have a ping time are skipped.
				await Task.WhenAll(Countries.AsParallel().Select(PingPrimaryCityAsync).ToList());
				await Task.WhenAll(Countries
					.SelectMany(x => x.Cities)
					.OrderByDescending(x => x.Servers.Select(y => y.Capacity ?? 0).DefaultIfEmpty().Average())
					.AsParallel()
					.Select(PingCityAsync)
					.ToList());
			}).ContinueWith(t => { SortCountriesByPing(); }, TaskScheduler.FromCurrentSynchronizationContext());

			task.ConfigureAwait(true);
			return task;
		}

		public Task PingAllServers()
		{
			var task = Task.Run(async () =>
			{
				var stopwatch = Stopwatch.StartNew();
				await Task.WhenAll(Countries
					.SelectMany(x => x.Cities)
					.SelectMany(x => x.Servers)
					.AsParallel()
					.Select(PingServerAsync)
					.ToList());
				stopwatch.Stop();
				_log.Info("Pinged all servers in {0} ms.", stopwatch.ElapsedMilliseconds);
			}).ContinueWith(t => { DataRefreshed?.Invoke(this, EventArgs.Empty); }, TaskScheduler.FromCurrentSynchronizationContext());

			task.ConfigureAwait(true);
			return task;
		}

		private Task PingPrimaryCityAsync(Country country)
		{
			return Task.Run(() => PingCity(country.Cities.FirstOrDefault()));
		}

		private Task PingCityAsync(City city)
		{
			return Task.Run(() =>
			{
				if (!city.PingResponseTime.HasValue)
					PingCity(city);
			});
		}

		private void PingCity(City city)
		{
			// A country with no cities passes null here and is skipped, as is every city while
			// offline.
			if (!_connectivityService.Connected || city == null)
				return;

			using var pingSender = new Ping();
			const int attemptAmount = 2;

			for (var i = 0; i < attemptAmount; i++)
			{
				try
				{
					// Pings the hostname formed from the city prefix and the configured domain,
					// with a 500 ms timeout and up to two attempts; errors are swallowed and the
					// previous ping time is kept.
					var ping = pingSender.Send(city.Prefix + Configuration.ApplicationSettings.Instance.PingDomain, 500);

					if (ping is {Status: IPStatus.Success})
					{
						city.PingResponseTime = (int)ping.RoundtripTime;
						break;
					}
				}
				catch (Exception)
				{
					// Ignore
				}
			}
		}

		public void SortCountriesByPing()
		{
			// Sort by server information (country).
			Countries.Sort((a, b) =>
			{
				// A country's key is its fastest pinged city; countries without any ping get
				// double.MaxValue and sort last.
				var aPing = a.Cities.Where(x => x.PingResponseTime.HasValue).OrderBy(x => x.PingResponseTime).FirstOrDefault()?.PingResponseTime ?? double.MaxValue;
				var bPing = b.Cities.Where(x => x.PingResponseTime.HasValue).OrderBy(x => x.PingResponseTime).FirstOrDefault()?.PingResponseTime ?? double.MaxValue;

				// Pings of 1 ms or less are treated as invalid.
				if (aPing <= 1.0)
					aPing = double.MaxValue;

				if (bPing <= 1.0)
					bPing = double.MaxValue;

				// Example: a country whose best city took 1 ms and another city 40 ms gets
				// MaxValue, not 40, because only the lowest value is checked; two countries at
				// MaxValue compare equal.
				return aPing.CompareTo(bPing);
			});
		}

		private Task PingServerAsync(Server server)
		{
			return Task.Run(() =>
			{
				if (!_connectivityService.Connected)
					return;

				using var pingSender = new Ping();
				const int attemptAmount = 2;

				for (var i = 0; i < attemptAmount; i++)
				{
					try
					{
						// Same retry scheme as PingCity, but it pings the server's address
						// directly with an 800 ms timeout.
						var ping = pingSender.Send(server.IPAddress, 800);

						if (ping is {Status: IPStatus.Success})
						{
							server.PingResponseTime = (int)ping.RoundtripTime;
							break;
						}
					}
					catch (Exception)
					{
						// Ignore
					}
				}
			});
		}
		#endregion

		#region Events

		/// <summary>
		/// DataRefreshed follows each successful load or refresh and each server-ping pass,
		/// DataLoaded follows the first API fill or any database load, and DataStored follows every
		/// commit attempt that gets past the empty-list guard.
		/// </summary>
		public event EventHandler DataRefreshed;

		public event EventHandler DataLoaded;

		public event EventHandler DataStored;
		#endregion

		/// <summary>
		/// Only the access token is sent; a null user yields a null value rather than an error.
		/// </summary>
		private Dictionary<string, object> GetSignatureDictionary(User user)
		{
			return new Dictionary<string, object>
			{
				{ApiConstants.ARGUMENT_ACCESS_TOKEN, user?.AccessToken}
			};
		}

		public void Dispose()
		{
			// Blocks until the commit finishes; a faulted commit surfaces here as an
			// AggregateException.
			if (_user != null)
				CommitToDb(_user).Wait();
		}
	}
}
