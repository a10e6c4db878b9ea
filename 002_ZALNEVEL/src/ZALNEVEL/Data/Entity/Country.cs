#region Using Directives

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

#endregion

namespace ZALNEVEL.Data.Entity
{
	/// <summary>
	/// Country - A country that holds VPN server cities; identified by its ISO 3166 country code.
	/// </summary>
	[Table("Country")]
	public class Country
	{
		public string CountryCode { get; set; }

		public string Name { get; set; }

		public bool IsHidden { get; set; }

		public List<City> Cities { get; set; } = new List<City>();

		public override bool Equals(object obj)
		{
			return obj is Country other && other.CountryCode == CountryCode;
		}

		public override int GetHashCode()
		{
			return CountryCode?.GetHashCode() ?? 0;
		}
	}
}
