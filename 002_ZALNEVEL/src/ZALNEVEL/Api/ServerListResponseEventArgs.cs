#region Using Directives

using System;
using System.Collections.Generic;
using ZALNEVEL.Data.Entity;

#endregion

namespace ZALNEVEL.Api
{
	/// <summary>
	/// ServerListResponseEventArgs - This is the event arguments for the server list response event.
	/// </summary>
	public class ServerListResponseEventArgs : EventArgs
	{
		/// <summary>
		/// Private Variables
		/// </summary>
		private List<Country> _Countries;
		private List<City> _Cities;
		private List<Server> _Servers;
		private List<ServerConfiguration> _ServerConfigurations;
		private Exception _Exception;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public ServerListResponseEventArgs()
		{
			// Lists start empty rather than null, so handlers can iterate them without a null
			// check.
			_Exception = null;
			_Countries = new List<Country>();
			_Cities = new List<City>();
			_Servers = new List<Server>();
			_ServerConfigurations = new List<ServerConfiguration>();
		}

		/// <summary>
		/// Exception Constructor
		/// </summary>
		/// <param name="Exception">The exception description.</param>
		public ServerListResponseEventArgs(Exception Exception)
		{
			// Even a failed response carries empty collections, so checking for an empty list does
			// not tell success from failure; Exception does.
			_Exception = Exception;
			_Countries = new List<Country>();
			_Cities = new List<City>();
			_Servers = new List<Server>();
			_ServerConfigurations = new List<ServerConfiguration>();
		}

		/// <summary>
		/// Exception - The exception description.
		/// </summary>
		public Exception Exception
		{
			// There is no setter, so Exception is fixed at construction; the list setters, by
			// contrast, can replace a list with null.
			get { return _Exception; }
		}

		/// <summary>
		/// Countries - The current countries cache.
		/// </summary>
		public List<Country> Countries
		{
			get { return _Countries; }
			set { _Countries = value; }
		}

		/// <summary>
		/// Cities - The current cities cache.
		/// </summary>
		public List<City> Cities
		{
			get { return _Cities; }
			set { _Cities = value; }
		}

		/// <summary>
		/// Servers - The current servers cache.
		/// </summary>
		public List<Server> Servers
		{
			get { return _Servers; }
			set { _Servers = value; }
		}

		/// <summary>
		/// ServerConfigurations - The current server configurations cache.
		/// </summary>
		public List<ServerConfiguration> ServerConfigurations
		{
			get { return _ServerConfigurations; }
			set { _ServerConfigurations = value; }
		}
	}
}
