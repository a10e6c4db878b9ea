using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyviNor.Client.Services;
using CyviNor.Tests.Api;
using Newtonsoft.Json.Linq;
using Xunit;
using ZALNEVEL.Api;
using ZALNEVEL.Data.Entity;

namespace CyviNor.Tests.Services
{
	[Collection("AccountService")]
	public class ServerProviderServiceTests
	{
		private readonly AccountServiceFixture _standIn;

		public ServerProviderServiceTests(AccountServiceFixture standIn)
		{
			_standIn = standIn;
			JoinedServices.Join(standIn.Service.BaseUrl);
		}

		// Signs in at the stand-in (demo unless named) and gives the user with its tokens.
		internal static async Task<User> LogIn(string username = "demo", string password = "demo-password")
		{
			var client = new ApiClient(ApiProviderType.CyviNorVpn);
			User user = null;
			client.LoginResponse += (sender, e) => user = e.User;
			await client.Login(new Dictionary<string, object> { { ApiConstants.ARGUMENT_USERNAME, username }, { ApiConstants.ARGUMENT_PASSWORD, password } });
			return user;
		}

		/// <summary>
		/// Makes one city per ping, named by the code and the ping. A null ping gives a city that
		/// was never pinged, and no pings gives a country without cities.
		/// </summary>
		private static Country Country(string code, params int?[] pings)
		{
			var country = new Country { CountryCode = code, Name = code };
			foreach (var ping in pings)
				country.Cities.Add(new City { Prefix = code + ping, CountryCountryCode = code, Country = country, PingResponseTime = ping });
			return country;
		}

		[Fact]
		public void SortCountriesByPing_PutsTheCountryWithTheFastestCityFirst_AndCountsPingsOf1msOrLessAsInvalid()
		{
			var servers = new ServerProviderService(JoinedServices.Get<NetworkConnectivityService>());
			servers.Countries.Add(Country("AA", 1));
			servers.Countries.Add(Country("BB", 90, 40));
			servers.Countries.Add(Country("CC", null, 25));
			servers.Countries.Add(Country("DD"));

			servers.SortCountriesByPing();

			// AA's only city answered in 1 ms, which counts as invalid, so CC (25 ms) comes first
			// and BB (40 ms, its fastest city) second.
			Assert.Equal(new[] { "CC", "BB" }, servers.Countries.Take(2).Select(x => x.CountryCode));
		}

		[Fact]
		public async Task RefreshFromApi_MergesTheServerList_AddedChangedHiddenAndRemoved()
		{
			var servers = JoinedServices.Get<ServerProviderService>();
			var user = await LogIn();
			var serversFile = Path.Combine(_standIn.Service.DataFolder, "servers.json");
			var original = File.ReadAllText(serversFile);
			try
			{
				JoinedServices.InstallContext();
				Assert.True(await (Task<bool>)servers.RefreshFromApi(user));
				// This object is kept so the later asserts can show that the merge updates it in
				// place rather than replacing it.
				var frankfurt01 = servers.Countries.Single(x => x.CountryCode == "DE").Cities.Single(x => x.Prefix == "de-fra").Servers.Single(x => x.Name == "de-fra-01");

				var list = JObject.Parse(original);
				var countries = (JArray)list["Countries"];
				var germany = countries.Single(x => (string)x["CountryCode"] == "DE");
				var unitedStates = countries.Single(x => (string)x["CountryCode"] == "US");
				// The first city and server in the file are taken to be de-fra and de-fra-01,
				// which the assert on frankfurt01 relies on.
				germany["Cities"][0]["Servers"][0]["Capacity"] = 80;                                     // changed
				var frankfurt09 = (JObject)germany["Cities"][0]["Servers"][0].DeepClone();               // added to a known city
				frankfurt09["Name"] = "de-fra-09";
				((JArray)germany["Cities"][0]["Servers"]).Add(frankfurt09);
				var newYork02 = unitedStates["Cities"][0]["Servers"][1];
				newYork02["Capacity"] = 100;                                                              // full and offline:
				newYork02["IsOnline"] = false;                                                            // hidden
				unitedStates["Cities"][1].Remove();                                                       // Los Angeles removed
				countries.Single(x => (string)x["CountryCode"] == "NL")["IsHidden"] = true;              // a hidden country
				var sweden = (JObject)germany.DeepClone();                                                // added
				sweden["CountryCode"] = "SE";
				sweden["Name"] = "Sweden";
				((JArray)sweden["Cities"]).RemoveAt(1);
				sweden["Cities"][0]["Prefix"] = "se-sto";
				sweden["Cities"][0]["Servers"][0]["Name"] = "se-sto-01";
				countries.Add(sweden);
				File.WriteAllText(serversFile, list.ToString());

				JoinedServices.InstallContext();
				Assert.True(await (Task<bool>)servers.RefreshFromApi(user));

				// A hidden country is dropped from the list entirely (NL below), while a hidden
				// server stays in its city with IsHidden set.
				Assert.Equal(new[] { "DE", "SE", "US" }, servers.Countries.Where(x => !x.IsHidden).Select(x => x.CountryCode).OrderBy(x => x));
				Assert.DoesNotContain(servers.Countries, x => x.CountryCode == "NL");
				Assert.Equal(80, frankfurt01.Capacity);
				Assert.Same(frankfurt01, servers.Countries.Single(x => x.CountryCode == "DE").Cities[0].Servers[0]);
				// The added server must hang off the existing city object, not a new copy of it.
				Assert.Same(frankfurt01.City, frankfurt01.City.Servers.Single(x => x.Name == "de-fra-09").City);
				var us = servers.Countries.Single(x => x.CountryCode == "US");
				Assert.Equal(new[] { "us-nyc" }, us.Cities.Select(x => x.Prefix));
				// New York's second server is full and offline, so it is kept but hidden.
				Assert.Equal(new[] { false, true }, us.Cities[0].Servers.Select(x => x.IsHidden));
			}
			finally
			{
				File.WriteAllText(serversFile, original);
			}
		}
	}
}
