// Stand-in for the ICSharpCode text editor library (no registry here serves it): syntax modes read
// from the .xshd files of a folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ICSharpCode.TextEditor.Document
{
	/// <summary>
	/// One mode of an .xshd file: its name, comment and string delimiters and keyword groups.
	/// </summary>
	internal class SyntaxMode
	{
		public string Name;
		public List<string> LineComments = new List<string>();
		public List<KeyValuePair<string, string>> Spans = new List<KeyValuePair<string, string>>();
		public List<KeyValuePair<string, string>> Strings = new List<KeyValuePair<string, string>>();
		public Dictionary<string, Color> Keywords = new Dictionary<string, Color>();
		public Color CommentColor = Color.Green;
		public Color StringColor = Color.Brown;

		/// <summary>
		/// Reads &lt;SyntaxDefinition name=".."&gt; with LineComment, BlockComment begin/end,
		/// String begin/end and Keywords color=".." elements.
		/// </summary>
		public static SyntaxMode Read(string path)
		{
			var root = XDocument.Load(path).Root;
			var mode = new SyntaxMode { Name = (string)root.Attribute("name") };
			// Only root children with these names are read, while a library .xshd keeps its spans
			// and keyword lists nested inside RuleSets, which this loop passes over.
			foreach (var element in root.Elements())
			{
				switch (element.Name.LocalName)
				{
					case "LineComment":
						mode.LineComments.Add(element.Value);
						break;
					case "BlockComment":
						mode.Spans.Add(new KeyValuePair<string, string>((string)element.Attribute("begin"), (string)element.Attribute("end")));
						break;
					case "String":
						mode.Strings.Add(new KeyValuePair<string, string>((string)element.Attribute("begin"), (string)element.Attribute("end")));
						break;
					case "Keywords":
						var color = Color.FromName((string)element.Attribute("color") ?? "Blue");
						foreach (var word in element.Value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
						{
							mode.Keywords[word] = color;
						}
						break;
				}
			}
			return mode;
		}

		/// <summary>
		/// The coloured ranges of a text: comments, strings and keywords.
		/// </summary>
		public List<Tuple<int, int, Color>> Colorize(string text)
		{
			var ranges = new List<Tuple<int, int, Color>>();
			int i = 0;
			while (i < text.Length)
			{
				var lineComment = LineComments.FirstOrDefault(c => string.CompareOrdinal(text, i, c, 0, c.Length) == 0);
				if (lineComment != null)
				{
					int end = text.IndexOf('\n', i);
					if (end < 0) end = text.Length;
					ranges.Add(Tuple.Create(i, end - i, CommentColor));
					i = end;
					continue;
				}
				if (TrySpan(text, ref i, Spans, CommentColor, ranges) || TrySpan(text, ref i, Strings, StringColor, ranges))
				{
					continue;
				}
				if (char.IsLetter(text[i]) || text[i] == '_')
				{
					int start = i;
					while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
					Color color;
					if (Keywords.TryGetValue(text.Substring(start, i - start), out color))
					{
						ranges.Add(Tuple.Create(start, i - start, color));
					}
					continue;
				}
				i++;
			}
			return ranges;
		}

		private static bool TrySpan(string text, ref int i, List<KeyValuePair<string, string>> spans, Color color, List<Tuple<int, int, Color>> ranges)
		{
			foreach (var span in spans)
			{
				if (string.CompareOrdinal(text, i, span.Key, 0, span.Key.Length) != 0) continue;
				int end = text.IndexOf(span.Value, i + span.Key.Length, StringComparison.Ordinal);
				end = end < 0 ? text.Length : end + span.Value.Length;
				ranges.Add(Tuple.Create(i, end - i, color));
				i = end;
				return true;
			}
			return false;
		}
	}

	public class FileSyntaxModeProvider
	{
		public FileSyntaxModeProvider(string folder)
		{
			Folder = Path.GetFullPath(folder);
		}

		internal string Folder { get; private set; }

		internal IEnumerable<SyntaxMode> ReadModes()
		{
			// Every .xshd file in the folder is read as soon as the provider is added, whereas the
			// library's provider first looks for a SyntaxModes.xml index there and reads the files
			// that it names.
			return Directory.GetFiles(Folder, "*.xshd").Select(SyntaxMode.Read);
		}
	}

	public class HighlightingManager
	{
		private static readonly HighlightingManager Instance = new HighlightingManager();
		private readonly Dictionary<string, SyntaxMode> _modes = new Dictionary<string, SyntaxMode>();
		private readonly HashSet<string> _folders = new HashSet<string>();

		public static HighlightingManager Manager
		{
			get { return Instance; }
		}

		/// <summary>
		/// Reads the folder's modes once; adding the same folder again changes nothing.
		/// </summary>
		public void AddSyntaxModeFileProvider(FileSyntaxModeProvider provider)
		{
			lock (_modes)
			{
				if (!_folders.Add(provider.Folder)) return;
				foreach (var mode in provider.ReadModes())
				{
					_modes[mode.Name] = mode;
				}
			}
		}

		internal SyntaxMode FindMode(string name)
		{
			lock (_modes)
			{
				SyntaxMode mode;
				return name != null && _modes.TryGetValue(name, out mode) ? mode : null;
			}
		}
	}
}
