/*
 * Creates a new, uniquely named folder under the temp path's "essential-tests" directory on each
 * call and returns its path.
 */
using System;
using System.IO;

namespace Essential.Tests
{
	/// <summary>
	/// Temp folders for tests.
	/// </summary>
	internal static class TestFiles
	{
		public static string NewFolder()
		{
			var dir = Path.Combine(Path.GetTempPath(), "essential-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
