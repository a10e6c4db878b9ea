#region Using Directives

using System.ComponentModel.DataAnnotations.Schema;

#endregion

namespace ZALNEVEL.Data.Entity
{
	/// <summary>
	/// SpeedTest - A server taking part in the speed test feature (no member of it is used yet).
	/// </summary>
	[Table("SpeedTest")]
	public class SpeedTest
	{
		public int SpeedTestId { get; set; }
	}
}
