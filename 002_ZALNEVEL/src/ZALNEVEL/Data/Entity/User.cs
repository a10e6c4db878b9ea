#region Using Directives

using System;
using System.ComponentModel.DataAnnotations.Schema;

#endregion

namespace ZALNEVEL.Data.Entity
{
	/// <summary>
	/// User - The account that is logged in: credentials, tokens and account state.
	/// </summary>
	[Table("User")]
	public class User
	{
		public int UserId { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		public string Email { get; set; }

		public string AccessToken { get; set; }

		public string RefreshToken { get; set; }

		public DateTime AccessTokenExpirationDate { get; set; }

		public DateTime AccountExpirationDate { get; set; }

		public int AccountType { get; set; }
	}
}
