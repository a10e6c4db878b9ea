#region Using Directives

using System;
using System.ComponentModel;
using System.Linq;

#endregion

namespace ZALNEVEL.Vpn.Extensions
{
	public static class EnumExtensions
	{
		/// <summary>
		/// ToParameterValue - The value's [Description] (as OpenVPN's configuration lines and the views name it), else its name.
		/// </summary>
		public static string ToParameterValue(this Enum value)
		{
			if (value == null) return null;

			var field = value.GetType().GetField(value.ToString());
			var description = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().FirstOrDefault();
			return description?.Description ?? value.ToString();
		}
	}
}
