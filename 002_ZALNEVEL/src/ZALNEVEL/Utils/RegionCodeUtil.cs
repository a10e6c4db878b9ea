#region Using Directives

using System;
using System.Globalization;

#endregion

namespace ZALNEVEL.Utils
{
	public static class RegionCodeUtil
	{
		/// <summary>
		/// Iso3166ToFullName - The English name of the country with the given ISO 3166 code; the code itself when it names no known region.
		/// </summary>
		public static string Iso3166ToFullName(string countryCode)
		{
			try
			{
				return new RegionInfo(countryCode).EnglishName;
			}
			catch (ArgumentException)
			{
				return countryCode;
			}
		}
	}
}
