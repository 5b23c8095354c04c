/*
 * Supplies context-sensitive completion for the Essential text editor, where
 * EssentialCodeCompletion opens a completion window backed by EssentialCodeCompletionProvider.
 * When the list is requested, the provider reads the text before the caret and infers the context
 * from brace depth and the last tokens: top level, after using or namespace, inside a namespace,
 * or inside an instance block. It then asks the resource locator for namespaces, concrete types or
 * properties not yet assigned. When an item is chosen, InsertAction expands it into a snippet
 * keyed by its symbol-type tag, aligns it to the caret column and selects the placeholder word so
 * the user can type over it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.TextEditor;
using ICSharpCode.TextEditor.Document;
using ICSharpCode.TextEditor.Gui.CompletionWindow;
using Essential.Core;
using Essential.Core.Types;
using Essential.Model.EssentialLang;

namespace Essential.Editor.CodeCompletion
{
	/// <summary>
	/// Completion situations: InferCurrentContext maps the text before the caret to one of these,
	/// and GenerateCompletionData picks the item list from it.
	/// </summary>
	public enum EEssentialContext
	{
		Unknow,
		InitialContext,
		ExtendsContext,
		NameSpaceContext,
		IdContext,
		InstanceContext,
		PropertyNameContext,
		PropertyValueContext,
	}

	public class EssentialCodeCompletion : CodeCompletionBase
	{
		private readonly IResourceLocator _resourceLocator;

		public EssentialCodeCompletion(IResourceLocator resourceLocator)
		{
			_resourceLocator = resourceLocator;
		}

		/// <summary>
		/// A new provider is built on each call, and the Closed handler from the base class is
		/// attached only when a window was returned.
		/// </summary>
		public override void ShowIntellisense(char key, string fileName, TextEditorControl editor, System.Windows.Forms.ImageList imageList)
		{
			var completionDataProvider = new EssentialCodeCompletionProvider(imageList,_resourceLocator);

			CodeCompletionWindow window = CodeCompletionWindow.ShowCompletionWindow(editor.FindForm(),
																					editor,
																					fileName,
																					completionDataProvider,
																					'a',
																					true,
																					false);

			if (window != null)
				window.Closed += CodeCompletion_Closed;
		}
	}

	/// <summary>
	/// Builds the completion list from the text before the caret and expands the chosen item into a
	/// snippet with a selected placeholder.
	/// </summary>
	public class EssentialCodeCompletionProvider : ICompletionDataProvider
	{
		/// <summary>
		/// Tags stored in each CompletionData's SymbolType; CreateSnippetToInsert switches on them
		/// to choose the snippet, so a new tag needs a matching case there.
		/// </summary>
		private const string SymbolTypeNamespace = "NAMESPACE";
		private const string SymbolTypeClass = "CLASS";
		private const string SymbolTypeProperty = "PROPERTY";
		private const string SymbolTypeUsingKeyword = "USING KW";
		private const string SymbolTypeNamespaceKeyword = "NAMESPACE KW";

		/// <summary>
		/// Matches a block header of two words followed by an opening brace, for example "Person p
		/// {", where group 1 is "Person"; it is used to find the instance block that encloses the
		/// caret.
		/// </summary>
		private static readonly Regex LocateTypeRegex =
			new Regex(
				"(\\w+)( |\\n|\\t|\\r)+(\\w+)( |\\n|\\t|\\r)*{",
				RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>
		/// Matches an assignment such as "Age = 3;", where group 1 is the property name and the
		/// value runs to the next semicolon.
		/// </summary>
		private static readonly Regex PropertyNameRegex =
			new Regex(
				"(\\w+)( |\\t|\\n|\\r)*=( |\\t|\\n|\\r)*([^;]+);",
				RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>
		/// Matches a directive such as "using a.b;", where group 2 holds the namespace name passed
		/// to the resource locator.
		/// </summary>
		private static readonly Regex RegUsingNs =
			new Regex(
				"using( |\\t|\\n|\\r)+([\\w|\\.]+)( |\\t|\\n|\\r)*;",
				RegexOptions.Multiline | RegexOptions.CultureInvariant | RegexOptions.Compiled);

		private readonly IResourceLocator _resourceLocator;

		public EssentialCodeCompletionProvider(System.Windows.Forms.ImageList imageList, IResourceLocator resourceLocator)
		{
			ImageList = imageList;
			_resourceLocator = resourceLocator;
		}

		public System.Windows.Forms.ImageList ImageList
		{
			get;
			set;
		}

		/// <summary>
		/// Null here and -1 below mean that no item is preselected when the window opens.
		/// </summary>
		public string PreSelection
		{
			get
			{
				return null;
			}
		}

		public int DefaultIndex
		{
			get
			{
				return -1;
			}
		}

		/// <summary>
		/// Letters, digits and underscore keep filtering the list; every other key is reported as
		/// BeforeStartKey.
		/// </summary>
		public CompletionDataProviderKeyResult ProcessKey(char key)
		{
			if (char.IsLetterOrDigit(key) || key == '_')
				return CompletionDataProviderKeyResult.NormalKey;

			return CompletionDataProviderKeyResult.BeforeStartKey;
		}

		/// <summary>
		/// The text before insertionOffset - 1, clamped to the document length, feeds the snippet
		/// builder. The part of the current line left of that column becomes the indentation for
		/// the snippet's later lines.
		/// </summary>
		public bool InsertAction(ICompletionData data, TextArea textArea, int insertionOffset, char key)
		{
			textArea.Caret.Position = textArea.Document.OffsetToPosition(Math.Min(insertionOffset - 1, textArea.Document.TextLength));
			int offset = Math.Min(insertionOffset - 1, textArea.Document.TextLength);
			IDocument document = textArea.Document;

			string previousText = document.GetText(0, offset);

			TextLocation position = document.OffsetToPosition(insertionOffset - 1);
			int previousLine = position.Line;
			string previousLineText = document.GetText(document.GetLineSegment(previousLine));
			string indentation;
			// Column 0 gives no indentation, and a column past the line end takes the whole line.
			if (position.Column <= 0)
				indentation = string.Empty;
			else
			{
				if (position.Column >= previousLineText.Length)
					indentation = previousLineText;
				else
					indentation = previousLineText.Substring(0, position.Column);
			}

			int selectOffsetColumn;
			int selectLength;
			int offSetLine;
			string expandedText = CreateSnippetToInsert(data, previousText, indentation, out selectOffsetColumn, out selectLength, out offSetLine);
			textArea.InsertString(expandedText);
			bool insert = data.InsertAction(textArea, key);

			// The placeholder is found from the caret line after insertion: offSetLine moves back
			// from the last inserted line, for example -3 for the four-line namespace snippet.
			// TextLocation takes the column first.
			if (selectOffsetColumn != -1 && selectLength != -1)
			{
				var start = new TextLocation(selectOffsetColumn, textArea.Caret.Position.Line + offSetLine);
				var end = new TextLocation(selectOffsetColumn + selectLength, textArea.Caret.Position.Line + offSetLine);
				textArea.SelectionManager.SetSelection(start, end);
				textArea.Caret.Position = end;
				textArea.Caret.UpdateCaretPosition();
			}
			return insert;
		}

		/// <summary>
		/// Everything before the caret decides the context; IdContext, Unknow and contexts without
		/// a case return an empty array.
		/// </summary>
		public ICompletionData[] GenerateCompletionData(string fileName, TextArea textArea, char charTyped)
		{
			string previousText = textArea.Document.GetText(0, textArea.Caret.Offset);
			EEssentialContext context = InferCurrentContext(previousText);

			var completionData = new List<CompletionData>();
			switch (context)
			{
				case EEssentialContext.InitialContext:
					// Using and namespace
					completionData.AddRange(
						new[]
						{
							new CompletionData("using ", 4, "Use a metamodel for importing types. Reuses all the definitions in the namespace.", SymbolTypeUsingKeyword),
							new CompletionData("namespace ", 4, "Defines a namespace for creating objects.", SymbolTypeNamespaceKeyword)
						});
					break;

				case EEssentialContext.NameSpaceContext:
					// Namespaces
					var namespaces = _resourceLocator.GetAllNamespacesInProject();
					foreach (var nameSpace in namespaces)
						completionData.Add(new CompletionData(nameSpace, 1, nameSpace, SymbolTypeNamespace));
					break;

				case EEssentialContext.InstanceContext:
					// Type names
					var namespacesUsed = ExtractUsingNameSpaces(previousText);
					var types = _resourceLocator.LocateModelElementByType<TypeDef>(namespacesUsed);
					var typesData = GetTypesCompletionData(types, 4);
					completionData.AddRange(typesData);
					break;

				// Finds the enclosing block's type name and the properties already assigned in it,
				// then resolves the name against the used namespaces. Only the first qualified
				// match is used, and only its remaining properties are offered.
				case EEssentialContext.PropertyValueContext:
					var usedNamespaces = ExtractUsingNameSpaces(previousText);
					IList<string> usedProperties = new List<string>();
					string instanceTypeName = LocateCurrentInstanceType(previousText, ref usedProperties);
					if (!string.IsNullOrEmpty(instanceTypeName))
					{
						IList<string> qualifiedNames = _resourceLocator.GetQualifiedNamesFor<TypeDef>(instanceTypeName, usedNamespaces);
						if (qualifiedNames.Count > 0)
						{
							ICompositeType instanceType = _resourceLocator.GetCompositeType(qualifiedNames[0], true);
							if (instanceType != null)
							{
								IList<CompletionData> unusedProperties = GetUnusedPropertiesCompletionData(instanceType, usedProperties, 2);
								completionData.AddRange(unusedProperties);
							}
						}
					}
					break;

				case EEssentialContext.IdContext:
				default:
					break;
			}

			return completionData.ToArray();
		}

		/// <summary>
		/// Returns the text to insert and, through the out values, the placeholder to select: a
		/// start column, a length and a line offset from the caret's final line. An item without a
		/// CompletionData symbol tag is inserted as plain text with no selection (-1).
		/// </summary>
		private string CreateSnippetToInsert(ICompletionData data, string previousText, string identation, out int selectStartColumn, out int selectLength, out int lineOffset)
		{
			selectStartColumn = -1;
			selectLength = -1;
			lineOffset = 0;

			var insetDataType = data as CompletionData;
			if ((insetDataType == null) || (insetDataType.SymbolType == null))
			{
				return data.Text;
			}

			// Non-whitespace characters become spaces, so the character count still equals the
			// start column.
			identation = CleanIdentation(identation);
			int indentationCounter = identation.Length; // column offset equals tab counter.

			switch (insetDataType.SymbolType)
			{
				// In "using namespace;", indentation + 6 with length 9 selects "namespace".
				case SymbolTypeUsingKeyword:
					selectStartColumn = indentationCounter + 6;
					selectLength = 9;
					lineOffset = 0;
					return string.Format(CultureInfo.InvariantCulture,
							"using namespace;");
				// The snippet has four lines: header, "{", a tabbed empty line and "}". An offset
				// of -3 goes back from the last line to the header, and indentation + 10 with
				// length 2 selects "ns".
				case SymbolTypeNamespaceKeyword:
					selectStartColumn = indentationCounter + 10;
					selectLength = 2;
					lineOffset = -3;
					return string.Format(CultureInfo.InvariantCulture,
						"namespace ns\n{0}{1}\n{0}\t\n{0}{2}",
						identation, "{", "}");

				case SymbolTypeNamespace:
					lineOffset = 0;
					return string.Format(CultureInfo.InvariantCulture, "{0}", data.Text);

				// The header is "Type name", so indentation + type length + 1 with length 4
				// selects "name". Each default property adds one newline, so two properties give a
				// line offset of -5.
				case SymbolTypeClass:
					string defaultProps = GetDefaultPropertiesFor(data.Text, identation + "\t", previousText);
					selectStartColumn = indentationCounter + data.Text.Length + 1;
					selectLength = 4;
					lineOffset = -3 - CountCharOcurrence(defaultProps, '\n');
					return string.Format(CultureInfo.InvariantCulture,
							 "{0} name\n{1}{2}\n{1}\t{4}\n{1}{3}",
							 data.Text, identation, "{", "}", defaultProps);

				// Indentation + name length + 3 skips " = ", and length 5 selects "value".
				case SymbolTypeProperty:
					selectStartColumn = indentationCounter + data.Text.Length + 3;
					selectLength = 5;
					lineOffset = 0;
					return string.Format(CultureInfo.InvariantCulture,
							 "{0} = value;",
							 data.Text);

				default:
					return data.Text;
			}
		}

		/// <summary>
		/// Keeps tabs and spaces and turns any other character into a space, so "ab\t" becomes "
		/// \t"; null gives an empty string.
		/// </summary>
		private static string CleanIdentation(IEnumerable<char> identation)
		{
			if (identation == null)
				return string.Empty;

			string cleanIdentation = "";
			foreach (char ch in identation)
			{
				if (ch == '\t' || ch == ' ')
				{
					cleanIdentation += ch;
				}
				else
				{
					cleanIdentation += " ";
				}
			}
			return cleanIdentation;
		}

		/// <summary>
		/// At depth 0, a preceding using or namespace keyword means a namespace name is expected.
		/// At depth 1, a preceding class keyword means an identifier is expected. At depth 2 or
		/// more, a statement start means a property assignment is expected.
		/// </summary>
		public static EEssentialContext InferCurrentContext(string previousText)
		{
			EEssentialScope scope = LocateScope(previousText);
			if (scope == EEssentialScope.Global)
			{
				if (AfterUsingOrExtendsOrNameSpaceKeyWord(previousText))
					return EEssentialContext.NameSpaceContext;
				return EEssentialContext.InitialContext;
			}
			if (EEssentialScope.Namespace == scope)
			{
				if (AfterClassKeywork(previousText))
					return EEssentialContext.IdContext;
				return EEssentialContext.InstanceContext;
			}
			if (EEssentialScope.Instance == scope)
			{
				if (AfterLBraceOrSemi(previousText))
					return EEssentialContext.PropertyValueContext;
				return EEssentialContext.IdContext;
			}
			return EEssentialContext.Unknow;
		}

		/// <summary>
		/// Depth is the count of '{' minus the count of '}' before the caret: 0 or less is Global,
		/// 1 is Namespace, and anything higher is Instance.
		/// </summary>
		public static EEssentialScope LocateScope(string previousText)
		{
			int lBraceCount = CountScopes(previousText, '{');
			int rBraceCount = CountScopes(previousText, '}');
			int diff = lBraceCount - rBraceCount;
			if (diff <= 0)
				return EEssentialScope.Global;

			if (diff == 1)
				return EEssentialScope.Namespace;

			return EEssentialScope.Instance;
		}

		/// <summary>
		/// Counts occurrences of ch, a brace as the very first character included.
		/// </summary>
		private static int CountScopes(string previousText, char ch)
		{
			// Each search restarts one past the previous hit, and the loop ends when IndexOf
			// returns -1.
			int currentLBrace = 0;
			int lBraceCount = 0;
			do
			{
				currentLBrace = previousText.IndexOf(ch, currentLBrace);
				if (currentLBrace >= 0)
				{
					lBraceCount++;
					currentLBrace++;
				}
			} while (currentLBrace > 0);
			return lBraceCount;
		}

		public static string GetLastToken(string previousText)
		{
			return GetPreviousTokens(previousText, 1, 0).Trim();
		}

		public static string GetSecondLastToken(string previousText)
		{
			return GetPreviousTokens(previousText, 1, 1).Trim();
		}

		/// <summary>
		/// Looks at the last two tokens, so both "class Foo" and a trailing "class" count.
		/// </summary>
		public static bool AfterClassKeywork(string previousText)
		{
			if (GetPreviousTokens(previousText, 2, 0).Contains(" class "))
				return true;
			return false;
		}

		/// <summary>
		/// True when "using" or "namespace" is among the last two tokens and they don't end with
		/// ";". For example, "using a.b" is true and "using a.b;" is false.
		/// </summary>
		public static bool AfterUsingOrExtendsOrNameSpaceKeyWord(string previousText)
		{
			var text = GetPreviousTokens(previousText, 2, 0);

			// using or extends already used
			if (text.TrimEnd().EndsWith(";", StringComparison.Ordinal))
				return false;

			if (text.Contains(" namespace ") || text.Contains(" using "))
				return true;
			return false;
		}

		/// <summary>
		/// Only the last token is checked, after trailing blank and comment lines are dropped, so a
		/// "// note" line after "x = 1;" still reads as a statement start.
		/// </summary>
		public static bool AfterLBraceOrSemi(string previousText)
		{
			var text = GetPreviousTokens(RemoveTrailingComments(previousText), 1, 0);
			if (text.Trim().Contains("{")
				|| text.TrimEnd().EndsWith(";", StringComparison.Ordinal)
				|| text.TrimEnd().EndsWith("}", StringComparison.Ordinal))
				return true;
			return false;
		}

		/// <summary>
		/// Text is split into lines, we take away the trailing lines that are empty or start with a comment.
		/// </summary>
		private static string RemoveTrailingComments(string text)
		{
			var sb = new StringBuilder(text.Length);

			var lines = text.Split('\n');
			int lineCount = lines.Length;
			// Walks back from the last line and stops at the first real line, so only the trailing
			// run of blank or comment lines is cut.
			for (int i = lines.Length - 1; i >= 0; i--)
			{
				if (!IsCommentLine(lines[i]))
					break;
				lineCount = i;
			}

			for (int i = 0; i < lineCount; i++)
			{
				sb.AppendLine(lines[i]);
			}

			return sb.ToString();
		}

		private static bool IsCommentLine(string line)
		{
			string trimedLine = line.Trim();
			if (string.IsNullOrEmpty(trimedLine) || trimedLine.StartsWith("//", StringComparison.Ordinal))
				return true;
			return false;
		}

		/// <summary>
		/// Joins tokenCount whitespace-separated tokens ending offset tokens before the last one,
		/// with a space before and after each. For example, "using a.b" with (2, 0) gives " using
		/// a.b ", and the padding lets callers match whole words such as " using ". With too few
		/// tokens it starts from the first.
		/// </summary>
		private static string GetPreviousTokens(string previousText, int tokenCount, int offset)
		{
			var sb = new StringBuilder(64);
			string[] tokens = previousText.Trim().Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
			int index = tokens.Length - tokenCount - offset;
			if (index < 0)
				index = 0;
			sb.Append(" ");
			while (index < tokens.Length - offset)
			{
				sb.Append(tokens[index]);
				sb.Append(" ");
				index++;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Tries block headers from the last one backwards and returns the first whose text up to
		/// the caret has exactly one unclosed brace, which is the block directly around the caret.
		/// A header whose nested block is still open gives depth 2 and is skipped. usedProperties
		/// is cleared and refilled from that block, and null is returned when nothing matches.
		/// </summary>
		private static string LocateCurrentInstanceType(string previousText, ref IList<string> usedProperties)
		{
			usedProperties.Clear();

			MatchCollection matches = LocateTypeRegex.Matches(previousText);
			for (int i = matches.Count - 1; i >= 0; i--)
			{
				Match match = matches[i];
				string matchText = match.Groups[1].Value;
				string leftText = previousText.Substring(match.Groups[1].Index, previousText.Length - match.Groups[1].Index);

				if (IsInScopeLevel(1, leftText))
				{
					EnlistUsedProperties(usedProperties, leftText);
					return matchText;
				}
			}
			return null;
		}

		private static bool IsInScopeLevel(int level, string previousText)
		{
			int lBraceSoFar = CountScopes(previousText, '{');
			int rBraceSoFar = CountScopes(previousText, '}');

			return lBraceSoFar - rBraceSoFar == level;
		}
		/// <summary>
		/// Keeps only names assigned at depth 1 within the block, so assignments inside nested
		/// blocks are left out.
		/// </summary>
		private static void EnlistUsedProperties(IList<string> usedProperties, string textBlock)
		{
			MatchCollection matches = PropertyNameRegex.Matches(textBlock);
			foreach (Match match in matches)
			{
				if (IsInScopeLevel(1, textBlock.Substring(0, match.Groups[1].Index)))
					usedProperties.Add(match.Groups[1].Value);
			}
		}

		private static IList<string> ExtractUsingNameSpaces(string previousText)
		{
			var usingNS = new List<string>();
			MatchCollection collection = RegUsingNs.Matches(previousText);
			foreach (Match match in collection)
			{
				usingNS.Add(match.Groups[2].Value);
			}
			return usingNS;
		}

		/// <summary>
		/// Offers each property of the type that is not in usedProperties, described as "type
		/// name".
		/// </summary>
		private static IList<CompletionData> GetUnusedPropertiesCompletionData(ICompositeType type, IList<string> usedProperties, int imageIndex)
		{
			var existing = new Dictionary<string, object>();
			foreach (var use in usedProperties)
			{
				existing[use] = null;
			}

			var completionList = new List<CompletionData>();
			foreach (var p in type.TypeDefinitions)
			{
				if (!existing.ContainsKey(p.Name))
				{
					var data = new CompletionData(p.Name, imageIndex,
												  string.Format(CultureInfo.InvariantCulture,
																"{0} {1}",
																p.Type,
																p.Name), SymbolTypeProperty);
					completionList.Add(data);
				}
			}

			return completionList;
		}

		/// <summary>
		/// Skips abstract types and keeps only the first type for each short name, described by
		/// that type's qualified name.
		/// </summary>
		private static IList<CompletionData> GetTypesCompletionData(IList<TypeDef> types, int imageIndex)
		{
			var dic = new Dictionary<string, string>();
			IList<CompletionData> list = new List<CompletionData>();
			foreach (var type in types)
			{
				if (!dic.ContainsKey(type.Name) && !type.Abstract)
				{
					dic[type.Name] = null;
					var data = new CompletionData(type.Name, imageIndex,
												  string.Format(CultureInfo.InvariantCulture,
																"{0}",
																type.ElementInfo.FullQualifiedName), SymbolTypeClass);
					list.Add(data);
				}
			}
			return list;
		}

		private static int CountCharOcurrence(string text, char ch)
		{
			int count = 0;
			foreach (char c in text)
			{
				if (ch == c) count++;
			}
			return count;
		}

		/// <summary>
		/// Builds one line per property of the type, each followed by a newline and the given
		/// indentation. It returns empty unless the name resolves to exactly one qualified name and
		/// a type. Placeholders are "" for string, false for bool, value otherwise, and ref for
		/// multi-valued properties. Optional properties are commented out and marked Optional.
		/// </summary>
		private string GetDefaultPropertiesFor(string typeName, string identation, string previousText)
		{
			IList<string> usingNamespaces = ExtractUsingNameSpaces(previousText);

			IList<string> qualifiedNames = _resourceLocator.LocateUniqueFullQualifiedNamesForTypes(typeName, usingNamespaces);
			if (qualifiedNames.Count != 1)
				return string.Empty;

			ICompositeType typeInstanceType = _resourceLocator.CompositeTypeProvider.GetType(qualifiedNames[0]);
			if (typeInstanceType == null)
				return string.Empty;

			var defaultProperties = new StringBuilder();
			foreach (var p in typeInstanceType.TypeDefinitions)
			{
				string n = "value";
				if (p.Type.FullTypeName.Equals("string", StringComparison.OrdinalIgnoreCase))
					n = "\"\"";
				else if (p.Type.FullTypeName.Equals("bool", StringComparison.OrdinalIgnoreCase))
					n = "false";

				if (p.Cardinality.IsUnivalued)
				{
					if (p.Cardinality.IsCompulsory)
						defaultProperties.AppendFormat("{0}= {1};\n{2}", p.Name, n, identation);
					else
						defaultProperties.AppendFormat("//{0}= {1}; // Optional \n{2}", p.Name, n, identation);
				}
				else
				{
					n = "ref";
					if (p.Cardinality.IsCompulsory)
						defaultProperties.AppendFormat("{0}= {1};\n{2}", p.Name, n, identation);
					else
						defaultProperties.AppendFormat("//{0}= {1}; // Optional \n{2}", p.Name, n, identation);
				}
			}
			return defaultProperties.ToString();
		}
	}
}
