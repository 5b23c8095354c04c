/*
 * Defines the error record, the reporter contract and a reporter that counts what it is given.
 * PegErrorReporter first increments its error or warning counter, then wraps the location, message
 * and arguments in an ErrorInformation and passes it to OnError. OnError does nothing unless a
 * subclass overrides it. HasErrors looks only at the error count, so warnings never set it, and
 * Clear resets both counters.
 */
using System.Collections.Generic;

namespace Essential.Core
{
	public enum ErrorLevel
	{
		Error,
		Warning,
		Info
	}

	public class ErrorInformation
	{
		public IList<object> Arguments { get; set; }

		public int Code { get; set; }

		public string HelpKeyword { get; set; }

		public ErrorLevel Level { get; set; }

		public SourceLocation Location { get; set; }

		public string Message { get; set; }

		public string Subcategory { get; set; }
	}

	public interface IErrorReporter
	{
		bool HasErrors { get; }

		int ErrorCount { get; }

		int WarningCount { get; }

		void Clear();

		void ReportError(SourceLocation location, string message, params object[] args);

		void ReportWarning(SourceLocation location, string message, params object[] args);
	}

	public interface IFileErrorReporter : IErrorReporter
	{
		string CurrentFileName { get; set; }
	}

	/// <summary>
	/// Counts the reported errors and warnings and hands each one to OnError.
	/// </summary>
	public class PegErrorReporter : IErrorReporter
	{
		public int ErrorCount { get; private set; }

		public int WarningCount { get; private set; }

		public bool HasErrors
		{
			get { return ErrorCount > 0; }
		}

		public virtual void Clear()
		{
			ErrorCount = 0;
			WarningCount = 0;
		}

		public void ReportError(SourceLocation location, string message, params object[] args)
		{
			// The counter is raised before OnError runs, so an override already sees a count that
			// includes this error.
			ErrorCount++;
			Report(ErrorLevel.Error, location, message, args);
		}

		public void ReportWarning(SourceLocation location, string message, params object[] args)
		{
			WarningCount++;
			Report(ErrorLevel.Warning, location, message, args);
		}

		private void Report(ErrorLevel level, SourceLocation location, string message, object[] args)
		{
			// Code and HelpKeyword keep their defaults of 0 and null. Subcategory is the level's
			// name, e.g. "Warning". The arguments are copied into a new list, and a null array
			// becomes an empty list.
			OnError(new ErrorInformation
			{
				Level = level,
				Location = location,
				Message = message,
				Arguments = args != null ? new List<object>(args) : new List<object>(),
				Subcategory = level.ToString()
			});
		}

		protected virtual void OnError(ErrorInformation errorInformation)
		{
		}
	}
}
