#region Using Directives

using System;

#endregion

namespace ZALNEVEL.Api
{
	/// <summary>
	/// ChangePasswordResponseEventArgs - The answer to a password change: Exception is null when the password was changed.
	/// </summary>
	public class ChangePasswordResponseEventArgs : EventArgs
	{
		public ChangePasswordResponseEventArgs()
		{
		}

		public ChangePasswordResponseEventArgs(Exception Exception)
		{
			this.Exception = Exception;
		}

		/// <summary>
		/// Exception - The exception description.
		/// </summary>
		public Exception Exception { get; }
	}
}
