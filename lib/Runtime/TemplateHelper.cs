/*
 * Renders named templates from StringTemplate group files, loading each file once into a
 * lock-guarded cache keyed by full path. For each render, the cached group gets a fresh error
 * listener that feeds the caller's list, and an adaptor that reads Instance properties through
 * ModelReader.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Antlr4.StringTemplate;
using Antlr4.StringTemplate.Misc;
using Essential.Model.EssentialLang;

namespace Essential.Runtime
{
	/// <summary>
	/// Renders the templates of .stg files with StringTemplate; each group file is loaded once.
	/// </summary>
	public static class TemplateHelper
	{
		private static readonly Dictionary<string, TemplateGroupFile> Groups = new Dictionary<string, TemplateGroupFile>();

		public static void ClearCache()
		{
			lock (Groups)
			{
				Groups.Clear();
			}
		}

		public static TemplateGroupFile GetGroup(string path)
		{
			// Normalized so that different spellings of one path share a group.
			path = Path.GetFullPath(path);
			lock (Groups)
			{
				TemplateGroupFile group;
				if (!Groups.TryGetValue(path, out group))
				{
					group = new TemplateGroupFile(path, Encoding.UTF8);
					Groups[path] = group;
				}
				return group;
			}
		}

		/// <summary>
		/// Renders a template with its arguments in order; what StringTemplate reports goes into
		/// errors.
		/// </summary>
		public static string Render(string path, string templateName, IList<string> parameters, IList<object> arguments, ModelReader reader, List<string> errors)
		{
			var group = GetGroup(path);
			var listener = new ErrorCollector(errors);
			// Set on every call, replacing the listener and adaptor left on the shared group, so
			// errors and property reads go to this caller's list and reader.
			group.Listener = listener;
			group.RegisterModelAdaptor(typeof(Instance), new InstanceAdaptor(reader));
			var template = group.GetInstanceOf(templateName);
			if (template == null)
			{
				errors.Add("Template " + templateName + " not found in " + path);
				return null;
			}
			// Parameters and arguments pair by position up to the shorter list, so three
			// parameters and two arguments set only the first two.
			for (int i = 0; i < parameters.Count && i < arguments.Count; i++)
			{
				template.Add(parameters[i], arguments[i]);
			}
			return template.Render(System.Globalization.CultureInfo.InvariantCulture);
		}

		private class InstanceAdaptor : IModelAdaptor
		{
			private readonly ModelReader _reader;

			public InstanceAdaptor(ModelReader reader)
			{
				_reader = reader;
			}

			public object GetProperty(Antlr4.StringTemplate.Interpreter interpreter, TemplateFrame frame, object obj, object property, string propertyName)
			{
				object value;
				// A property the class declares but the instance leaves out reads as null; a
				// property the class lacks raises the no-such-property exception.
				if (!_reader.TryRead((Instance)obj, propertyName, out value))
				{
					throw new TemplateNoSuchPropertyException(obj, propertyName);
				}
				return value;
			}
		}

		private class ErrorCollector : ITemplateErrorListener
		{
			private readonly List<string> _errors;

			public ErrorCollector(List<string> errors)
			{
				_errors = errors;
			}

			/// <summary>
			/// All four kinds of StringTemplate message land in the same list as text.
			/// </summary>
			public void CompiletimeError(TemplateMessage msg)
			{
				_errors.Add(msg.ToString());
			}

			public void InternalError(TemplateMessage msg)
			{
				_errors.Add(msg.ToString());
			}

			public void IOError(TemplateMessage msg)
			{
				_errors.Add(msg.ToString());
			}

			public void RuntimeError(TemplateMessage msg)
			{
				_errors.Add(msg.ToString());
			}
		}
	}
}
