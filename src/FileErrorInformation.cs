/*
 * Wraps a reported error together with the name of the file that was being processed. Every other
 * property reads through to the wrapped error, so the wrapper stays in step with it.
 */
using System.Collections.Generic;
using Essential.Core;

namespace Essential.Editor
{
	internal class FileErrorInformation : ErrorInformation
	{
		private readonly ErrorInformation _errInfo;

		public FileErrorInformation(ErrorInformation errorInfo, string sourceFileName)
		{
			_errInfo = errorInfo;
			SourceFileName = sourceFileName;
		}

		public IList<object> Arguments
		{
			get { return _errInfo.Arguments; }
		}

		public int Code
		{
			get { return _errInfo.Code; }
		}

		public string HelpKeyword
		{
			get { return _errInfo.HelpKeyword; }
		}

		public ErrorLevel Level
		{
			get { return _errInfo.Level; }
		}

		public SourceLocation Location
		{
			get { return _errInfo.Location; }
		}

		public string Message
		{
			get { return _errInfo.Message; }
		}

		public string Subcategory
		{
			get { return _errInfo.Subcategory; }
		}

		public string SourceFileName
		{
			// This holds the file name passed in when the error was reported, and ReportError
			// falls back to it when the location names no file.
			get; private set;
		}
	}
}
