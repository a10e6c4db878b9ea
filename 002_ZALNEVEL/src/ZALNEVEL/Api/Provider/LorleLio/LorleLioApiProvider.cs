/*
 * Calls a remote JSON API through RestSharp and reports each result through an event rather than a
 * return value. FetchServerList turns a flat list of server records into a Country, City and
 * Server tree. Login posts the given parameters and maps the "result" field to a user or to an
 * exception. Token refresh and password change report a NotSupportedException at once. Callers
 * must subscribe to the events before calling, because the returned tasks carry no data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RestSharp;
using RestSharp.Serialization.Json;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Utils;
using ZALNEVEL.Resources;
using RestSharp.Serializers;

namespace ZALNEVEL.Api.Provider.LorleLio {
    class LorleLioApiProvider : IApiProvider {
        public event EventHandler<LoginResponseEventArgs> LoginResponse;
        public event EventHandler<ServerListResponseEventArgs> ServerListResponse;
        public event EventHandler<AccessTokenRefreshedEventArgs> AccessTokenRefreshedResponse;
        public event EventHandler<ChangePasswordResponseEventArgs> ChangePasswordResponse;

        /// <summary>
        /// One client, built in the constructor, is shared by every request.
        /// </summary>
        private RestClient _RestClient = null;
        private string _ApiBaseUrl = ApiSettings.LorleLioApiBaseUrl;

        private Exception _Exception = null;

        public LorleLioApiProvider() {
            this._RestClient = new RestClient(_ApiBaseUrl);
            // Responses typed application/json are handled by RestSharp's JSON deserializer, but
            // the methods below parse Content themselves with Json.NET.
            this._RestClient.AddHandler("application/json", new JsonDeserializer()); 
        }

        protected virtual void OnServerListResponse(ServerListResponseEventArgs e) {
            ServerListResponse?.Invoke(this, e);
        }

        protected virtual void OnLoginResponse(LoginResponseEventArgs e) {
            LoginResponse?.Invoke(this, e);
        }

        // The answer's JSON, or null when it is none (no answer, an error page).
        private static JObject ParseOrNull(IRestResponse response) {
            try {
                return JObject.Parse(response.Content);
            }
            catch(JsonException) {
                return null;
            }
        }

        public async Task FetchServerList(Dictionary<string, object> RequestParameters) {

            RestRequest request = new RestRequest("serverlist.json", Method.GET);
            request.JsonSerializer = new RestSharp.Serialization.Json.JsonSerializer();

            IRestResponse response = await _RestClient.ExecuteTaskAsync(request);

            JObject jsonObject = ParseOrNull(response);
            // A missing answer, a missing "server" key and an empty array all count as invalid, so
            // the else branch can index jsonObject["server"] without a null check.
            if((jsonObject?["server"]?.ToArray()?.Count() ?? 0) <= 0) {
               
                ServerListResponseEventArgs eventArgs = new ServerListResponseEventArgs(new ApiInvalidResponseException(Strings.API_INVALID_RESPONSE));
                OnServerListResponse(eventArgs);
            }

            else {

                ServerListResponseEventArgs eventArgs = new ServerListResponseEventArgs();

                // Records are flat and get grouped: countries are unique by code, cities by name
                // within one country, and servers by hostname within one city. For example, two
                // rows with country "de" and cities A and B give one Country holding two City
                // entries. A repeated hostname in the same city keeps the first row.
                foreach(var token in jsonObject["server"].ToArray()) {

                    Country country = eventArgs.Countries.FirstOrDefault(x => x.CountryCode == token["country"].ToString());
                    if(country == null) {
                        country = new Country();
                        country.CountryCode = token["country"].ToString();
                        country.Name = RegionCodeUtil.Iso3166ToFullName(country.CountryCode);
                        country.Cities = new List<City>();
                        eventArgs.Countries.Add(country);
                    }

                    City city = country?.Cities?.FirstOrDefault(x => x.Name == token["city"].ToString());
                    if(city == null) {
                        city = new City();
                        city.Name = token["city"].ToString();
                        city.CountryCountryCode = country.CountryCode;
                        city.Country = country;
                        city.Servers = new List<Server>();
                        country.Cities.Add(city);
                        // The event's flat Cities and Servers lists hold the same objects as the
                        // tree.
                        eventArgs.Cities.Add(city);
                    }

                    Server server = city?.Servers?.FirstOrDefault(x => x.Name == token["hostname"].ToString());
                    if(server == null) {
                        server = new Server();
                        // A capacity that is not an integer makes int.Parse throw, so the
                        // exception leaves through the returned task and no event is raised.
                        server.Capacity = int.Parse(token["capacity"].ToString());
                        server.City = city;
                        server.IPAddress = token["net_ip"].ToString();
                        server.Name = token["hostname"].ToString();

                        city.Servers.Add(server);
                        eventArgs.Servers.Add(server);
                    }
                }

                // Raised once, after the whole list is built.
                OnServerListResponse(eventArgs);
            }
        }

        public async Task Login(Dictionary<string, object> RequestParameters) {

            RestRequest request = new RestRequest("customer/login", Method.POST);
            request.JsonSerializer = new RestSharp.Serialization.Json.JsonSerializer();
            request.AddJsonBody(RequestParameters);

            // With ConfigureAwait(false), the rest of the method, including the LoginResponse
            // handlers, may run on a thread-pool thread instead of the caller's context, unlike in
            // FetchServerList.
            IRestResponse response = await _RestClient.ExecuteTaskAsync(request).ConfigureAwait(false);
            LoginResponseEventArgs eventArgs;

            JObject jsonObject = ParseOrNull(response);
            // No JSON or no "result" key is an invalid response, not a failed login.
            if(jsonObject?["result"] == null) {
                this.OnLoginResponse(new LoginResponseEventArgs(new ApiInvalidResponseException(Strings.API_INVALID_RESPONSE)));
            }
            else if(jsonObject["result"].ToString() == "1") {
                // Only the exact text "1" counts as success. The user is built from the request's
                // own "username" and "password" entries, so both keys must be present.
                eventArgs = new LoginResponseEventArgs();
                eventArgs.User = new ZALNEVEL.Data.Entity.User { Username = RequestParameters["username"].ToString(), Password = RequestParameters["password"].ToString()};
                this.OnLoginResponse(eventArgs);
            }
            else {
                // Any other result value, such as "0", is reported as bad credentials with no
                // user.
                eventArgs = new LoginResponseEventArgs();
                eventArgs.User = null;
                eventArgs.Exception = new ApiAuthenticationException(Strings.AUTHENTICATION_INVALID_CREDENTIALS);
                this.OnLoginResponse(eventArgs);
            }
        }

        public Task RefreshAccessToken(Dictionary<string, object> RequestParameters) {
            // Handlers run synchronously before the completed task is returned.
            AccessTokenRefreshedResponse?.Invoke(this, new AccessTokenRefreshedEventArgs(new NotSupportedException()));
            return Task.CompletedTask;
        }

        public Task ChangePassword(Dictionary<string, object> RequestParameters) {
            ChangePasswordResponse?.Invoke(this, new ChangePasswordResponseEventArgs(new NotSupportedException()));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Exposes the backing field, which only this class can set.
        /// </summary>
        public Exception Exception {
            get {
                return this._Exception;
            }
            private set {
                this._Exception = value;
            }
        }
    }
}
