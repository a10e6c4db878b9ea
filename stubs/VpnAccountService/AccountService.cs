// Stand-in for the CyviNor VPN account service the client logs in to (CyviNorVpnApiProvider) and for the
// LorleLio endpoints (LorleLioApiProvider). Keeps accounts in data/accounts.json and the server tree in
// data/servers.json, checks credentials and tokens, issues tokens and answers from that data.
//   POST api/login     {username, password, ...}        -> 200 account + tokens | 401
//   POST api/token     {refreshToken, accessToken}      -> 200 account + new tokens | 204 (token unknown)
//   POST api/servers   {accessToken}                    -> 200 servers.json | 401
//   POST api/password  {accessToken, password, newPassword} -> 200 {} | 401 (and accounts.json is rewritten)
//   POST customer/login {username, password}            -> {"result": "1"} or {"result": "0"}
//   GET  serverlist.json                                -> {"server": [{country, city, hostname, capacity, net_ip}]}
//   GET  ip                                             -> {"ip_address", "location": {"city", "country_long"}} of the caller,
//                                                          located by data/locations.json (city false when unknown)
//   GET  appcast.xml                                    -> data/appcast.xml, the update feed (NetSparkle's RSS)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VpnAccountService
{
	public class AccountService
	{
		private static readonly TimeSpan AccessTokenLifetime = TimeSpan.FromHours(1);

		private readonly HttpListener _Listener = new HttpListener();
		private readonly List<Session> _Sessions = new List<Session>();

		private class Session
		{
			public string Username, AccessToken, RefreshToken;
			public DateTime AccessTokenExpirationDate;
		}

		public AccountService(int port, string dataFolder)
		{
			BaseUrl = "http://127.0.0.1:" + port + "/";
			DataFolder = dataFolder;
			_Listener.Prefixes.Add(BaseUrl);
		}

		public static string DefaultDataFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

		public string BaseUrl { get; }

		public string DataFolder { get; }

		private string AccountsFile => Path.Combine(DataFolder, "accounts.json");

		private string ServersFile => Path.Combine(DataFolder, "servers.json");

		public void Start()
		{
			_Listener.Start();
			Task.Run(Listen);
		}

		public void Stop()
		{
			_Listener.Close();
		}

		private async Task Listen()
		{
			while (_Listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _Listener.GetContextAsync().ConfigureAwait(false);
				}
				catch (Exception) when (!_Listener.IsListening)
				{
					return;
				}

				_ = Task.Run(() => Answer(context));
			}
		}

		private void Answer(HttpListenerContext context)
		{
			var status = 200;
			string body;
			try
			{
				var request = context.Request;
				var json = request.HasEntityBody
					? JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd())
					: new JObject();
				lock (_Sessions)
					body = Route(request.HttpMethod, request.Url.AbsolutePath.Trim('/'), json, ref status, request.RemoteEndPoint.Address);
			}
			catch (Exception)
			{
				status = 500;
				body = null;
			}

			var response = context.Response;
			response.StatusCode = status;
			if (body != null)
			{
				var bytes = Encoding.UTF8.GetBytes(body);
				response.ContentType = "application/json";
				response.ContentLength64 = bytes.Length;
				response.OutputStream.Write(bytes, 0, bytes.Length);
			}
			response.Close();
		}

		private string Route(string method, string path, JObject request, ref int status, IPAddress caller)
		{
			switch (method + " " + path)
			{
				case "POST api/login":
					var account = FindAccount((string)request["username"], (string)request["password"]);
					if (account == null)
						return Fail(401, ref status);
					return AccountAnswer(account, NewSession((string)account["Username"]));

				case "POST api/token":
					var refreshed = _Sessions.FirstOrDefault(x => x.RefreshToken == (string)request["refreshToken"]);
					var owner = refreshed == null ? null : ReadAccounts().FirstOrDefault(x => (string)x["Username"] == refreshed.Username);
					if (owner == null)
						return Fail(204, ref status);
					_Sessions.Remove(refreshed);
					return AccountAnswer(owner, NewSession(refreshed.Username));

				case "POST api/servers":
					if (FindSession(request) == null)
						return Fail(401, ref status);
					return File.ReadAllText(ServersFile);

				case "POST api/password":
					var session = FindSession(request);
					var accounts = ReadAccounts();
					var changed = session == null ? null : accounts.FirstOrDefault(x => (string)x["Username"] == session.Username && (string)x["Password"] == (string)request["password"]);
					if (changed == null || string.IsNullOrEmpty((string)request["newPassword"]))
						return Fail(401, ref status);
					changed["Password"] = (string)request["newPassword"];
					File.WriteAllText(AccountsFile, accounts.ToString(Formatting.Indented));
					return "{}";

				case "POST customer/login":
					return new JObject { ["result"] = FindAccount((string)request["username"], (string)request["password"]) == null ? "0" : "1" }.ToString();

				case "GET serverlist.json":
					var servers = from country in JObject.Parse(File.ReadAllText(ServersFile))["Countries"]
								  from city in country["Cities"]
								  from server in city["Servers"]
								  select new JObject
								  {
									  ["country"] = country["CountryCode"], ["city"] = city["Name"], ["hostname"] = server["Name"],
									  ["capacity"] = server["Capacity"], ["net_ip"] = server["IPAddress"]
								  };
					return new JObject { ["server"] = new JArray(servers) }.ToString();

				case "GET ip":
					var location = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(DataFolder, "locations.json")))[caller.ToString()];
					return new JObject
					{
						["ip_address"] = caller.ToString(),
						["location"] = location ?? new JObject { ["city"] = false, ["country_long"] = null }
					}.ToString();

				case "GET appcast.xml":
					return File.ReadAllText(Path.Combine(DataFolder, "appcast.xml"));

				default:
					return Fail(404, ref status);
			}
		}

		private static string Fail(int code, ref int status)
		{
			status = code;
			return null;
		}

		private JArray ReadAccounts() => JArray.Parse(File.ReadAllText(AccountsFile));

		private JObject FindAccount(string username, string password) =>
			(JObject)ReadAccounts().FirstOrDefault(x => username != null && (string)x["Username"] == username && (string)x["Password"] == password);

		private Session FindSession(JObject request) =>
			_Sessions.FirstOrDefault(x => x.AccessToken == (string)request["accessToken"] && x.AccessTokenExpirationDate > DateTime.UtcNow);

		private Session NewSession(string username)
		{
			var session = new Session
			{
				Username = username,
				AccessToken = Guid.NewGuid().ToString("N"),
				RefreshToken = Guid.NewGuid().ToString("N"),
				AccessTokenExpirationDate = DateTime.UtcNow.Add(AccessTokenLifetime)
			};
			_Sessions.Add(session);
			return session;
		}

		/// <summary>
		/// AccountAnswer - the account and its tokens; an account past its expiry date answers account type 3 (expired).
		/// </summary>
		private static string AccountAnswer(JToken account, Session session)
		{
			var expiry = account["AccountExpirationDate"]?.ToObject<DateTime>().ToUniversalTime() ?? DateTime.MinValue;
			return new JObject
			{
				["Username"] = session.Username,
				["Email"] = account["Email"],
				["AccessToken"] = session.AccessToken,
				["RefreshToken"] = session.RefreshToken,
				["AccessTokenExpirationDate"] = session.AccessTokenExpirationDate,
				["AccountExpirationDate"] = expiry,
				["AccountType"] = expiry != DateTime.MinValue && expiry < DateTime.UtcNow ? 3 : (int?)account["AccountType"] ?? 4
			}.ToString();
		}
	}
}
