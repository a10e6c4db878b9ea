#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

#endregion

namespace ZALNEVEL.Api
{
	/// <summary>
	/// IApiProvider - One account service: each call answers through its response event, also when it fails (the event's Exception).
	/// </summary>
	public interface IApiProvider
	{
		event EventHandler<LoginResponseEventArgs> LoginResponse;
		event EventHandler<ServerListResponseEventArgs> ServerListResponse;
		event EventHandler<AccessTokenRefreshedEventArgs> AccessTokenRefreshedResponse;
		event EventHandler<ChangePasswordResponseEventArgs> ChangePasswordResponse;

		Task Login(Dictionary<string, object> RequestParameters);

		Task FetchServerList(Dictionary<string, object> RequestParameters);

		Task RefreshAccessToken(Dictionary<string, object> RequestParameters);

		Task ChangePassword(Dictionary<string, object> RequestParameters);
	}
}
