namespace Essential.Core
{
	/// <summary>
	/// A 1-based line and column in a source text.
	/// </summary>
	public class SourcePoint
	{
		public SourcePoint(int line, int column)
		{
			Line = line;
			Column = column;
		}

		public int Line { get; private set; }

		public int Column { get; private set; }
	}

	/// <summary>
	/// From the first character to one past the last; Length counts the characters covered.
	/// </summary>
	public class SourceSpan
	{
		public SourceSpan(SourcePoint start, SourcePoint end)
			: this(start, end, 0)
		{
		}

		public SourceSpan(SourcePoint start, SourcePoint end, int length)
		{
			Start = start;
			End = end;
			Length = length;
		}

		public SourcePoint Start { get; private set; }

		public SourcePoint End { get; private set; }

		public int Length { get; private set; }
	}

	public class SourceLocation
	{
		public SourceLocation(string fileName, SourceSpan span)
		{
			FileName = fileName;
			Span = span;
		}

		public string FileName { get; private set; }

		public SourceSpan Span { get; private set; }
	}
}
