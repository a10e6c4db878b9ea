using System;
using System.Data.SQLite;
using Xunit;

namespace CyviNor.Tests.Zalnevel
{
	/// <summary>A test that reaches the SQLite database: skipped where SQLite's native interop does not load (e.g. linux-arm64).</summary>
	public sealed class SqliteFactAttribute : FactAttribute
	{
		/// <summary>
		/// Lazy opens the probe connection once per process, not once per attribute instance.
		/// </summary>
		private static readonly Lazy<string> Reason = new Lazy<string>(() =>
		{
			try
			{
				using (var connection = new SQLiteConnection("Data Source=:memory:")) connection.Open();
				return null;
			}
			catch (Exception e)
			{
				return "SQLite's native interop does not load on this machine (" + e.GetType().Name + ")";
			}
		});

		public SqliteFactAttribute()
		{
			// A null reason means the in-memory connection opened. Otherwise the test is reported
			// as skipped, with the reason.
			if (Reason.Value != null) Skip = Reason.Value;
		}
	}
}
