#region Using Directives

using System;

#endregion

namespace ZALNEVEL.Api
{
	/// <summary>
	/// ApiAuthenticationException - The service refused the credentials or the token.
	/// </summary>
	public class ApiAuthenticationException : Exception
	{
		public ApiAuthenticationException(string Message) : base(Message) { }
	}

	/// <summary>
	/// ApiNoContentException - The service answered with nothing (e.g. a refresh token it no longer knows).
	/// </summary>
	public class ApiNoContentException : Exception
	{
		public ApiNoContentException(string Message, Exception InnerException) : base(Message, InnerException) { }
	}

	/// <summary>
	/// ApiInvalidResponseException - The service's answer could not be read.
	/// </summary>
	public class ApiInvalidResponseException : Exception
	{
		public ApiInvalidResponseException(string Message) : base(Message) { }

		public ApiInvalidResponseException(string Message, Exception InnerException) : base(Message, InnerException) { }
	}

	/// <summary>
	/// ApiTimeoutException - The service did not answer in time (or could not be reached).
	/// </summary>
	public class ApiTimeoutException : Exception
	{
		public ApiTimeoutException(string Message, Exception InnerException) : base(Message, InnerException) { }
	}
}
