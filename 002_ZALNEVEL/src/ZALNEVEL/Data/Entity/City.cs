#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

#endregion

namespace ZALNEVEL.Data.Entity
{
	/// <summary>
	/// City - A city of a country that holds VPN servers; identified by its prefix and country code.
	/// </summary>
	[Table("City")]
	public class City
	{
		public string Prefix { get; set; }

		public string CountryCountryCode { get; set; }

		public Country Country { get; set; }

		public string Name { get; set; }

		public bool IsHidden { get; set; }

		public bool IsFavorite { get; set; }

		public int? PingResponseTime { get; set; }

		public DateTime LastConnectedDate { get; set; }

		public List<Server> Servers { get; set; } = new List<Server>();

		public override bool Equals(object obj)
		{
			return obj is City other && other.Prefix == Prefix && other.CountryCountryCode == CountryCountryCode;
		}

		public override int GetHashCode()
		{
			return (Prefix?.GetHashCode() ?? 0) ^ (CountryCountryCode?.GetHashCode() ?? 0);
		}
	}
}
