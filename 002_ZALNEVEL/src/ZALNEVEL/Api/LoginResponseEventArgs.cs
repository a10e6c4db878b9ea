#region Using Directives

using System;
using ZALNEVEL.Data.Entity;

#endregion

namespace ZALNEVEL.Api
{
	/// <summary>
	/// LoginResponseEventArgs - This is the event arguments for the login response event.
	/// </summary>
	public class LoginResponseEventArgs : EventArgs
	{
		/// <summary>
		/// Private Variables
		/// </summary>
		private User _User;
		private Exception _Exception;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public LoginResponseEventArgs()
		{
			// Both stay null here; each of the other constructors sets exactly one of User or
			// Exception.
			_User = null;
			_Exception = null;
		}

		/// <summary>
		/// User Constructor
		/// </summary>
		/// <param name="User">The user entity that contains the current login account information.</param>
		public LoginResponseEventArgs(User User)
		{
			_User = User;
			_Exception = null;
		}

		/// <summary>
		/// Exception Constructor
		/// </summary>
		/// <param name="Exception">The exception description.</param>
		public LoginResponseEventArgs(Exception Exception)
		{
			// User is always null when an exception is supplied, so handlers should check
			// Exception first.
			_User = null;
			_Exception = Exception;
		}

		/// <summary>
		/// User - The user entity that contains the current login account information.
		/// </summary>
		public User User
		{
			get { return _User; }
			set { _User = value; }
		}

		/// <summary>
		/// Exception - The exception description.
		/// </summary>
		public Exception Exception
		{
			get { return _Exception; }
			set { _Exception = value; }
		}
	}
}
