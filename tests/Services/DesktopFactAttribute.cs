using System;
using CyviNor.Tests.Zalnevel;
using Xunit;

namespace CyviNor.Tests.Services
{
	/// <summary>
	/// A test whose path reaches WPF (PresentationFramework) and the SQLite database: skipped where either does not load
	/// (Mono has no PresentationFramework; SQLite's interop does not load on linux-arm64).
	/// </summary>
	public sealed class DesktopFactAttribute : FactAttribute
	{
		public DesktopFactAttribute()
		{
			// Type.GetType with this name gives null, rather than throwing, when
			// PresentationFramework is not found.
			if (Type.GetType("System.Windows.Application, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
				Skip = "PresentationFramework (WPF) does not load here";
			else
				Skip = new SqliteFactAttribute().Skip;
		}
	}
}
