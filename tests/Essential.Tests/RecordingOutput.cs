/*
 * Records output for tests. Each written line is stored in Lines as "Source: text", and Text joins
 * them with \n. Focus, Clear and ScrollToEnd do nothing, so Lines keeps every line written for the
 * object's whole lifetime.
 */
using System.Collections.Generic;
using System.Globalization;
using Essential.Core.Services;

namespace Essential.Tests
{
	/// <summary>
	/// Keeps what the library writes to the output, for the tests to read.
	/// </summary>
	internal class RecordingOutput : IOutputService
	{
		public readonly List<string> Lines = new List<string>();

		public EOutputMessageSource ActiveSource { get; set; }

		public string Text
		{
			get { return string.Join("\n", Lines); }
		}

		public void Focus()
		{
		}

		public void WriteLine(EOutputMessageSource source, string data)
		{
			Lines.Add(source + ": " + data);
		}

		public void WriteLine(EOutputMessageSource source, string format, params object[] args)
		{
			// Formats with the invariant culture, so numbers in recorded lines do not depend on
			// the machine's culture.
			WriteLine(source, string.Format(CultureInfo.InvariantCulture, format, args));
		}

		public void Clear()
		{
		}

		public void ScrollToEnd()
		{
		}
	}
}
