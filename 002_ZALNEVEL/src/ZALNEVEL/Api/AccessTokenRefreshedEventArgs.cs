#region Using Directives

using System;

#endregion

namespace ZALNEVEL.Api
{
	/// <summary>
	/// AccessTokenRefreshedEventArgs - This is the event arguments for the access token refresh response event.
	/// </summary>
	public class AccessTokenRefreshedEventArgs : EventArgs
	{
		/// <summary>
		/// Private Variables
		/// </summary>
		private string _AccessToken;
		private string _RefreshToken;
		private DateTime _AccessTokenExpirationDate;
		private DateTime _AccountExpirationDate;
		private Exception _Exception;
		private int _AccountType;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public AccessTokenRefreshedEventArgs()
		{
			// The default state is empty tokens, DateTime.MinValue dates and AccountType 4; the
			// exception constructor sets the same values, so the two should be kept in step.
			AccessToken = string.Empty;
			RefreshToken = string.Empty;
			// MinValue stands for "no date received", not a real expiry.
			AccessTokenExpirationDate = DateTime.MinValue;
			AccountExpirationDate = DateTime.MinValue;
			_AccountType = 4;

			_Exception = null;
		}

		/// <summary>
		/// AccessToken and RefreshToken Constructor
		/// </summary>
		public AccessTokenRefreshedEventArgs(string AccessToken, string RefreshToken, DateTime AccessTokenExpirationDate, DateTime AccountExpirationDate, int AccountType)
		{
			// Parameters share the property names, so this. is required; without it each parameter
			// would be assigned to itself and the properties would stay null.
			this.AccessToken = AccessToken;
			this.RefreshToken = RefreshToken;
			this.AccessTokenExpirationDate = AccessTokenExpirationDate;
			this.AccountExpirationDate = AccountExpirationDate;
			_AccountType = AccountType;

			_Exception = null;
		}

		/// <summary>
		/// Exception Constructor
		/// </summary>
		/// <param name="Exception">The exception description.</param>
		public AccessTokenRefreshedEventArgs(Exception Exception)
		{
			// On failure the tokens and dates carry the default values, so handlers should check
			// Exception before using them.
			AccessToken = string.Empty;
			RefreshToken = string.Empty;
			AccessTokenExpirationDate = DateTime.MinValue;
			AccountExpirationDate = DateTime.MinValue;
			_AccountType = 4;

			// This is the only constructor that sets Exception; the others leave it null.
			_Exception = Exception;
		}

		/// <summary>
		/// Exception - The exception description.
		/// </summary>
		public Exception Exception
		{
			get { return _Exception; }
			set { _Exception = value; }
		}

		/// <summary>
		/// AccessToken - The AccessToken is the special token that allows a read-only access to the MethodLorleLio REST web application.
		/// </summary>
		public string AccessToken
		{
			get { return _AccessToken; }
			set { _AccessToken = value; }
		}

		/// <summary>
		/// RefreshToken - The RefreshToken is the special token that allows a read-write-modify access to the MethodLorleLio REST web application.
		/// </summary>
		public string RefreshToken
		{
			get { return _RefreshToken; }
			set { _RefreshToken = value; }
		}

		/// <summary>
		/// AccessTokenExpirationDate - The UTC DateTime that the current AccessToken and RefreshToken will expire.
		/// </summary>
		public DateTime AccessTokenExpirationDate
		{
			get { return _AccessTokenExpirationDate; }
			set { _AccessTokenExpirationDate = value; }
		}

		/// <summary>
		/// AccountExpirationDate - The UTC DateTime that the account username/password is valid for.
		/// </summary>
		public DateTime AccountExpirationDate
		{
			get { return _AccountExpirationDate; }
			set { _AccountExpirationDate = value; }
		}

		/// <summary>
		/// AccountType - The account type of the user.
		/// </summary>
		public int AccountType
		{
			get { return _AccountType; }
			set { _AccountType = value; }
		}
	}
}
