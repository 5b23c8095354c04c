/*
 * Loads and checks the input model once, on first demand, and keeps every reported problem as a
 * formatted line in a private list. Subclasses reach the parsed model through Model.
 * AreSettingsValid and ReportErrors expose the outcome of that single load.
 */
using System.Collections.Generic;
using System.Globalization;
using Essential.Core;
using Essential.Core.Services;
using Essential.Model.EssentialLang;

namespace Essential.Runtime
{
	/// <summary>
	/// What both generators share: the input file must parse and check without errors.
	/// </summary>
	public abstract class GeneratorBase : IGenerator
	{
		protected readonly string InputFile;
		protected readonly string OutputDir;
		protected readonly IOutputService Output;
		protected readonly IResourceLocator Locator;
		private readonly List<string> _errors = new List<string>();
		private EssentialFile _model;
		private bool _validated;

		protected GeneratorBase(string inputFile, string outputDir, IOutputService output, IResourceLocator locator)
		{
			InputFile = inputFile;
			OutputDir = outputDir;
			Output = output;
			Locator = locator;
		}

		/// <summary>
		/// Null when loading failed or gave a model of another kind, so subclasses should read it
		/// only once AreSettingsValid is true.
		/// </summary>
		protected EssentialFile Model
		{
			get
			{
				Validate();
				return _model;
			}
		}

		public bool AreSettingsValid
		{
			get
			{
				Validate();
				return _model != null && _errors.Count == 0;
			}
		}

		private void Validate()
		{
			if (_validated) return;
			// The flag is set before loading, so the locator is asked only once and every later
			// call reuses the stored model and errors.
			_validated = true;
			var reporter = new Collector(_errors);
			_model = Locator.LocateModel(InputFile, reporter) as EssentialFile;
			// The cast yields null for a model that is not an EssentialFile, and no error is
			// reported in that case; this line gives ReportErrors something to print.
			if (_model == null && _errors.Count == 0) _errors.Add(InputFile + ": not a model that can be read.");
		}

		public void ReportErrors()
		{
			Validate();
			foreach (var error in _errors)
			{
				Output.WriteLine(EOutputMessageSource.Generation, error);
			}
			Output.WriteLine(EOutputMessageSource.Generation, "{0} has {1} errors; nothing was generated.", InputFile, _errors.Count);
		}

		public abstract void Execute();

		private class Collector : PegErrorReporter
		{
			private readonly List<string> _errors;

			public Collector(List<string> errors)
			{
				_errors = errors;
			}

			/// <summary>
			/// Appends to the generator's own list as file(line,column): error: message, with any
			/// arguments formatted using the invariant culture.
			/// </summary>
			protected override void OnError(ErrorInformation e)
			{
				var message = e.Arguments != null && e.Arguments.Count > 0 ? string.Format(CultureInfo.InvariantCulture, e.Message, new List<object>(e.Arguments).ToArray()) : e.Message;
				_errors.Add(string.Format(CultureInfo.InvariantCulture, "{0}({1},{2}): error: {3}", e.Location.FileName, e.Location.Span.Start.Line, e.Location.Span.Start.Column, message));
			}
		}
	}
}
