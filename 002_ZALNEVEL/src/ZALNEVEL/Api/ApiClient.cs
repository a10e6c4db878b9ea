#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALNEVEL.Api.Provider;

#endregion

namespace ZALNEVEL.Api
{
	/// <summary>
	/// ApiClient - Talks to one account service: hands each call to the provider ApiProviderFactory returns and raises its responses.
	/// </summary>
	public class ApiClient
	{
		private readonly IApiProvider _ApiProvider;

		public event EventHandler<LoginResponseEventArgs> LoginResponse;
		public event EventHandler<ServerListResponseEventArgs> ServerListResponse;
		public event EventHandler<AccessTokenRefreshedEventArgs> AccessTokenRefreshedResponse;
		public event EventHandler<ChangePasswordResponseEventArgs> ChangePasswordResponse;

		/// <summary>
		/// ApiClient Constructor
		/// </summary>
		/// <param name="ApiProvider">The account service to talk to.</param>
		public ApiClient(ApiProviderType ApiProvider)
		{
			_ApiProvider = ApiProviderFactory.GetApiProvider(ApiProvider);
			_ApiProvider.LoginResponse += (sender, e) => LoginResponse?.Invoke(this, e);
			_ApiProvider.ServerListResponse += (sender, e) => ServerListResponse?.Invoke(this, e);
			_ApiProvider.AccessTokenRefreshedResponse += (sender, e) => AccessTokenRefreshedResponse?.Invoke(this, e);
			_ApiProvider.ChangePasswordResponse += (sender, e) => ChangePasswordResponse?.Invoke(this, e);
		}

		/// <summary>
		/// Login - Signs in with ApiConstants.ARGUMENT_USERNAME, ARGUMENT_PASSWORD (and ARGUMENT_KEY, ARGUMENT_CLIENT_VERSION, ARGUMENT_CLIENT_OS); answers LoginResponse.
		/// </summary>
		public Task Login(Dictionary<string, object> RequestParameters)
		{
			return _ApiProvider.Login(RequestParameters);
		}

		/// <summary>
		/// FetchServerList - Fetches the server list with ApiConstants.ARGUMENT_ACCESS_TOKEN; answers ServerListResponse.
		/// </summary>
		public Task FetchServerList(Dictionary<string, object> RequestParameters)
		{
			return _ApiProvider.FetchServerList(RequestParameters);
		}

		/// <summary>
		/// RefreshAccessToken - Trades ApiConstants.ARGUMENT_REFRESH_TOKEN (and ARGUMENT_ACCESS_TOKEN) for new tokens; answers AccessTokenRefreshedResponse.
		/// </summary>
		public Task RefreshAccessToken(Dictionary<string, object> RequestParameters)
		{
			return _ApiProvider.RefreshAccessToken(RequestParameters);
		}

		/// <summary>
		/// ChangePassword - Changes the password with ApiConstants.ARGUMENT_ACCESS_TOKEN, ARGUMENT_PASSWORD (the current one) and ARGUMENT_NEW_PASSWORD; answers ChangePasswordResponse.
		/// </summary>
		public Task ChangePassword(Dictionary<string, object> RequestParameters)
		{
			return _ApiProvider.ChangePassword(RequestParameters);
		}
	}
}
