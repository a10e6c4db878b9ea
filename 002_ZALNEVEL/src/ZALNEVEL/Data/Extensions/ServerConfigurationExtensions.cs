#region Using Directives

using System.Collections.Generic;
using System.Linq;
using ZALNEVEL.Data.Entity;

#endregion

namespace ZALNEVEL.Data.Extensions
{
	public static class ServerConfigurationExtensions
	{
		/// <summary>
		/// ToBestServer - The first usable configuration in the given order (callers order by capacity): not hidden,
		/// on a server that is not hidden, with room left (capacity below 100).
		/// </summary>
		public static ServerConfiguration ToBestServer(this IEnumerable<ServerConfiguration> configurations)
		{
			return configurations.First(x => !x.IsHidden && !x.Server.IsHidden && (x.Capacity ?? 0) < 100);
		}
	}
}
