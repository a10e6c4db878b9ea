#region Using Directives

using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Resources;

#endregion

namespace ZALNEVEL.Api.Provider.CyviNor
{
	/// <summary>
	/// CyviNorVpnApiProvider - The CyviNor VPN account service (ApiSettings.CyviNorVpnApiBaseUrl): JSON posted to api/login,
	/// api/token, api/servers and api/password. Every call answers through its event; failures carry an Api*Exception.
	/// </summary>
	internal class CyviNorVpnApiProvider : IApiProvider
	{
		/// <summary>
		/// RequestTimeout - Milliseconds to wait for an answer (the client's services wait 30 s for the event).
		/// </summary>
		private const int RequestTimeout = 15000;

		public event EventHandler<LoginResponseEventArgs> LoginResponse;
		public event EventHandler<ServerListResponseEventArgs> ServerListResponse;
		public event EventHandler<AccessTokenRefreshedEventArgs> AccessTokenRefreshedResponse;
		public event EventHandler<ChangePasswordResponseEventArgs> ChangePasswordResponse;

		private readonly RestClient _RestClient;

		/// <summary>
		/// ServerListAnswer - The server list as the service sends it: the country tree, down to the server configurations.
		/// </summary>
		private class ServerListAnswer
		{
			public List<Country> Countries { get; set; }
		}

		public CyviNorVpnApiProvider()
		{
			_RestClient = new RestClient(ApiSettings.CyviNorVpnApiBaseUrl) { Timeout = RequestTimeout };
		}

		public Task Login(Dictionary<string, object> RequestParameters)
		{
			return Answer(async () => new LoginResponseEventArgs(await Post<User>("api/login", RequestParameters).ConfigureAwait(false)),
				exception => new LoginResponseEventArgs(exception), eventArgs => LoginResponse?.Invoke(this, eventArgs));
		}

		public Task RefreshAccessToken(Dictionary<string, object> RequestParameters)
		{
			return Answer(() => Post<AccessTokenRefreshedEventArgs>("api/token", RequestParameters),
				exception => new AccessTokenRefreshedEventArgs(exception), eventArgs => AccessTokenRefreshedResponse?.Invoke(this, eventArgs));
		}

		public Task FetchServerList(Dictionary<string, object> RequestParameters)
		{
			return Answer(async () => ToServerList(await Post<ServerListAnswer>("api/servers", RequestParameters).ConfigureAwait(false)),
				exception => new ServerListResponseEventArgs(exception), eventArgs => ServerListResponse?.Invoke(this, eventArgs));
		}

		public Task ChangePassword(Dictionary<string, object> RequestParameters)
		{
			return Answer(async () =>
				{
					await Post<JObject>("api/password", RequestParameters).ConfigureAwait(false);
					return new ChangePasswordResponseEventArgs();
				},
				exception => new ChangePasswordResponseEventArgs(exception), eventArgs => ChangePasswordResponse?.Invoke(this, eventArgs));
		}

		/// <summary>
		/// Answer - Raises the call's answer, or what Failed makes of its exception.
		/// </summary>
		private static async Task Answer<TEventArgs>(Func<Task<TEventArgs>> Call, Func<Exception, TEventArgs> Failed, Action<TEventArgs> Raise)
		{
			TEventArgs eventArgs;
			try
			{
				eventArgs = await Call().ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				eventArgs = Failed(exception);
			}
			Raise(eventArgs);
		}

		/// <summary>
		/// ToServerList - The event arguments of the country tree, each child joined to its parent (keys and references).
		/// </summary>
		private static ServerListResponseEventArgs ToServerList(ServerListAnswer Answer)
		{
			if (Answer.Countries == null)
				throw new ApiInvalidResponseException(Strings.API_INVALID_RESPONSE);

			ServerListResponseEventArgs eventArgs = new ServerListResponseEventArgs { Countries = Answer.Countries };
			foreach (Country country in Answer.Countries)
			{
				foreach (City city in country.Cities)
				{
					city.Country = country;
					city.CountryCountryCode = country.CountryCode;
					eventArgs.Cities.Add(city);

					foreach (Server server in city.Servers)
					{
						server.City = city;
						server.CityPrefix = city.Prefix;
						server.CityCountryCountryCode = country.CountryCode;
						eventArgs.Servers.Add(server);

						foreach (ServerConfiguration configuration in server.ServerConfigurations)
						{
							configuration.Server = server;
							configuration.ServerName = server.Name;
							configuration.ServerIPAddress = server.IPAddress;
							eventArgs.ServerConfigurations.Add(configuration);
						}
					}
				}
			}
			return eventArgs;
		}

		/// <summary>
		/// Post - Posts the parameters as JSON and reads the answer as T. No answer (or none in time): ApiTimeoutException;
		/// 401: ApiAuthenticationException; 204 or an empty body: ApiNoContentException; anything else unreadable: ApiInvalidResponseException.
		/// </summary>
		private async Task<T> Post<T>(string Resource, Dictionary<string, object> RequestParameters)
		{
			RestRequest request = new RestRequest(Resource, Method.POST);
			request.AddJsonBody(RequestParameters);

			IRestResponse response = await _RestClient.ExecuteAsync(request).ConfigureAwait(false);

			if (response.ResponseStatus != ResponseStatus.Completed)
				throw new ApiTimeoutException(Strings.API_TIMEOUT, response.ErrorException);

			if (response.StatusCode == HttpStatusCode.Unauthorized)
				throw new ApiAuthenticationException(Strings.AUTHENTICATION_INVALID_CREDENTIALS);

			if (response.StatusCode == HttpStatusCode.NoContent || string.IsNullOrWhiteSpace(response.Content))
				throw new ApiNoContentException(Strings.API_NO_CONTENT, null);

			T result = default(T);
			try
			{
				if (response.IsSuccessful)
					result = JToken.Parse(response.Content).ToObject<T>();
			}
			catch (JsonException exception)
			{
				throw new ApiInvalidResponseException(Strings.API_INVALID_RESPONSE, exception);
			}

			return result != null ? result : throw new ApiInvalidResponseException(Strings.API_INVALID_RESPONSE);
		}
	}
}
