/*
 * Classifies file paths by their extension with one shared, case-insensitive suffix test, logs
 * exceptions to standard error, and defines the runtime's exception type. IsParseableFile is true
 * when any of the single-extension checks is true.
 */
using System;
using System.IO;

namespace Essential.Runtime
{
	public static class Utils
	{
		public static string GetFileName(string path)
		{
			// Null or empty input is returned unchanged instead of being passed to
			// Path.GetFileName.
			return string.IsNullOrEmpty(path) ? path : Path.GetFileName(path);
		}

		/// <summary>
		/// Returns false for a null file. The ordinal, case-insensitive test means "Model.ESS"
		/// matches ".ess". Only the end of the whole string is checked, so the folder part of a
		/// path does not matter.
		/// </summary>
		private static bool HasExtension(string file, string extension)
		{
			return file != null && file.EndsWith(extension, StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsEssentialMetamodeFile(string file)
		{
			return HasExtension(file, ".meta");
		}

		public static bool IsEssentialModelFile(string file)
		{
			return HasExtension(file, ".ess");
		}

		public static bool IsStgTemplateFile(string file)
		{
			return HasExtension(file, ".stg");
		}

		public static bool IsStaTemplateFile(string file)
		{
			return HasExtension(file, ".sta");
		}

		public static bool IsTemplateFile(string file)
		{
			return IsStgTemplateFile(file) || IsStaTemplateFile(file);
		}

		public static bool IsTransformationFile(string file)
		{
			return HasExtension(file, ".mtrx");
		}

		public static bool IsControlFile(string file)
		{
			return HasExtension(file, ".ctl");
		}

		public static bool IsParseableFile(string file)
		{
			return IsEssentialMetamodeFile(file) || IsEssentialModelFile(file) || IsTemplateFile(file)
				|| IsTransformationFile(file) || IsControlFile(file);
		}
	}

	public static class Logger
	{
		/// <summary>
		/// Writes the exception's ToString, which includes its type, message and stack trace.
		/// </summary>
		public static void Log(Exception ex)
		{
			Console.Error.WriteLine(ex);
		}
	}

	public class EssentialRuntimeException : Exception
	{
		public EssentialRuntimeException(string message)
			: base(message)
		{
		}

		public EssentialRuntimeException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
