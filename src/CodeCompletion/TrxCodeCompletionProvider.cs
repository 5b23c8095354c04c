/*
 * Offers code completion for a transformation-language editor. It works out a context from the
 * text before the caret, using the brace nesting depth and the last one or two
 * whitespace-separated tokens. From that context it builds completion entries out of keywords,
 * model elements found through the resource locator, and transformation parameters. When an entry
 * is chosen, InsertAction expands it into a snippet and may select a placeholder word so the user
 * can type over it. The symbol-type strings stored on each entry decide which snippet
 * CreateSnippetToInsert produces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Essential.Core;
using Essential.Core.Types;
using Essential.Model.EssentialLang;
using Essential.Model.Trx;
using Essential.Parser;
using ICSharpCode.TextEditor;
using ICSharpCode.TextEditor.Document;
using ICSharpCode.TextEditor.Gui.CompletionWindow;

namespace Essential.Editor.CodeCompletion
{
    public class TrxCodeCompletionProvider : ICompletionDataProvider
    {

        /// <summary>
        /// Symbol-type tags stored on each CompletionData and matched in CreateSnippetToInsert.
        /// Entries tagged with SymbolTransformation or SymbolVariable reach the default branch
        /// there and insert only their text.
        /// </summary>
        private const string SymbolTypeNamespace = "NAMESPACE";
        private const string SymbolTypeUsingKeyword = "USING KW";
        private const string SymbolTypeNamespaceKeyword = "NAMESPACE KW";
        private const string SymbolTypeTransformation = "TRXNAME";
        private const string SymbolTypeTransformationKeyword = "TRANSFORMATION KW";
        private const string SymbolTypeForeachKeyword = "FOREACH KW";
        private const string SymbolTypeIfKeyword = "IF KW";
        private const string SymbolTypeCloneKeyword = "CLONE KW";
        private const string SymbolTypeClass = "TypeId";
        private const string SymbolInstance = "Instance";
        private const string SymbolTransformation = "TransformationId";
        private const string SymbolVariable = "Valiable";

        /// <summary>
        /// Group 2 captures the imported name, so "using Foo.Bar;" yields "Foo.Bar"; every match in
        /// the preceding text is collected by ExtractUsingNameSpaces.
        /// </summary>
        private static readonly Regex RegUsingNs = new Regex(@"using( |\t|\n|\r)+([\w|\.]+)( |\t|\n|\r)*;", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// The greedy params group runs to the last ')' on the same line, because '.' does not
        /// match a newline; "transformation t(A a, B b)" gives params "A a, B b".
        /// </summary>
        private static readonly Regex TrxParamsRegex = new Regex(@"transformation\s+(?<name>\w+)\s*\((?<params>.*)\)", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static readonly Regex TrxParamRegex = new Regex(@"(?<type>\w+)\s+(?<param>\w+)", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Used by LocateCurrentTrx; the optional m2m prefix lets "m2mtransformation" headers match
        /// too, and the name group holds the identifier before '('.
        /// </summary>
        private static readonly Regex TrxNameRegex = new Regex(@"(?<m2m>m2m)?transformation\s+(?<name>\w+)\s*\(", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// The name group is \w+, so "namespace a.b" captures only "a".
        /// </summary>
        private static readonly Regex NamespaceRegex = new Regex(@"namespace( |\t|\n|\r)+(?<name>\w+)", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private readonly IResourceLocator _resourceLocator;

        public TrxCodeCompletionProvider(ImageList imageList, IResourceLocator resourceLocator)
        {
            ImageList = imageList;
            _resourceLocator = resourceLocator;
        }

        public ImageList ImageList { get; set; }

        #region ICompletionDataProvider

        public string PreSelection
        {
            get { return null; }
        }

        public int DefaultIndex
        {
            get { return -1; }
        }

        /// <summary>
        /// Letters, digits and '_' keep building the identifier; any other key, such as a space or
        /// '(', returns InsertionKey.
        /// </summary>
        public CompletionDataProviderKeyResult ProcessKey(char key)
        {
            return (char.IsLetterOrDigit(key) || key == '_') ? CompletionDataProviderKeyResult.NormalKey : CompletionDataProviderKeyResult.InsertionKey;
        }

        /// <summary>
        /// The caret is moved back one position from insertionOffset, capped at the document
        /// length. The indentation is taken as the current line's text before that column, and the
        /// snippet is inserted at the caret.
        /// </summary>
        public bool InsertAction(ICompletionData data, TextArea textArea, int insertionOffset, char key)
        {
            textArea.Caret.Position = textArea.Document.OffsetToPosition(Math.Min(insertionOffset - 1, textArea.Document.TextLength));
            IDocument document = textArea.Document;
            string previousText = document.GetText(0, Math.Min(insertionOffset - 1, textArea.Document.TextLength));
            TextLocation textLocation = document.OffsetToPosition(insertionOffset - 1);
            int lineNo = textLocation.Line;
            string lineText = document.GetText(document.GetLineSegment(lineNo));
            string identation;
            // At column 0 there is no indentation; a column at or beyond the line end takes the
            // whole line. Otherwise the prefix up to the column is used, e.g. "    Foo" at column
            // 4 gives four spaces.
            if (textLocation.Column <= 0)
                identation = string.Empty;
            else if (textLocation.Column >= lineText.Length)
                identation = lineText;
            else
                identation = lineText.Substring(0, textLocation.Column);

            int selectStartColumn, selectLength, lineOffset;

            string textToIns = CreateSnippetToInsert(data, previousText, identation, out selectStartColumn, out selectLength, out lineOffset);
            textArea.InsertString(textToIns);
            // Both values stay -1 for entries with no placeholder, and then nothing is selected.
            // lineOffset is relative to the caret line after insertion: a four-line snippet leaves
            // the caret on its closing-brace line, so -3 returns to the first line, where the
            // placeholder sits.
            if (selectStartColumn != -1 && selectLength != -1)
            {
                TextLocation startPos = new TextLocation(selectStartColumn, textArea.Caret.Position.Line + lineOffset);
                TextLocation endPos = new TextLocation(selectStartColumn + selectLength, textArea.Caret.Position.Line + lineOffset);
                textArea.SelectionManager.SetSelection(startPos, endPos);
                textArea.Caret.Position = endPos;
                textArea.Caret.UpdateCaretPosition();
            }

            return true;
        }

        #endregion ICompletionDataProvider

        /// <summary>
        /// Takes all text from the start of the document up to the caret and lets
        /// InferCurrentContext pick one branch. The list order follows the order of the AddRange
        /// calls.
        /// </summary>
        public ICompletionData[] GenerateCompletionData(string fileName, TextArea textArea, char charTyped)
        {
            string previousText = textArea.Document.GetText(0, textArea.Caret.Offset);

            ETrxContext currentContext = InferCurrentContext(previousText);

            List<CompletionData> dataList = new List<CompletionData>();
            switch (currentContext)
            {
                case ETrxContext.InitialContext:
                    dataList.AddRange(new[]
                    {
                        new CompletionData("using", 4, "Use a metamodel for importing types and models. Reuses all the definitions in the namespace.", SymbolTypeUsingKeyword),
                        new CompletionData("namespace", 4, "Defines a namespace for creating transformations.", SymbolTypeNamespaceKeyword)
                    });
                    break;

                case ETrxContext.NameSpaceContext:
                    dataList.AddRange(GetAllNamespacesInProject());
                    break;

                case ETrxContext.TransformationContext:
                    dataList.AddRange(new[]
                    {
                        new CompletionData("transformation", 4, "Create a transformation.", SymbolTypeTransformationKeyword)
                    });
                    break;

                case ETrxContext.StatementContext:
                    dataList.AddRange(new[]
                    {
                        new CompletionData("if", 4, "If Statement.", SymbolTypeIfKeyword),
                        new CompletionData("foreach", 4, "Foreach Statement.", SymbolTypeForeachKeyword),
                        new CompletionData("Clone", 4, "Clone Statement.", SymbolTypeCloneKeyword)
                    });

                    // Types are searched only in namespaces named by using statements before the
                    // caret.
                    IList<string> namespaces = ExtractUsingNameSpaces(previousText);

                    IEnumerable<CompletionData> typeCompletionDatas = GetTypesCompletionData(_resourceLocator.LocateModelElementByType<TypeDef>(namespaces), 2);
                    dataList.AddRange(typeCompletionDatas);
                    break;

                // Identifier positions offer parameters of the current transformation,
                // transformations and instances from the imported namespaces, and then every
                // namespace in the project.
                case ETrxContext.IdContext:
                    IList<string> searchNamespaces = ExtractUsingNameSpaces(previousText);
                    dataList.AddRange(GetAccesibleVariables(previousText));
                    dataList.AddRange(GetAccesibleTransformations(previousText, searchNamespaces));

                    IEnumerable<CompletionData> instanceDatas = GetInstancesCompletionData(_resourceLocator.LocateModelElementByType<Instance>(searchNamespaces), 2);
                    dataList.AddRange(instanceDatas);
                    dataList.AddRange(GetAllNamespacesInProject());
                    break;

                default:
                    break;
            }

            return dataList.ToArray();
        }

        /// <summary>
        /// Returns the text to insert and reports the placeholder column and length, plus its line
        /// relative to the caret line after insertion. Items that are not CompletionData, or carry
        /// no symbol type, return plain text with no selection.
        /// </summary>
        private string CreateSnippetToInsert(ICompletionData data, string previousText, string identation, out int selectStartColumn, out int selectLength, out int lineOffset)
        {
            selectStartColumn = -1;
            selectLength = -1;
            lineOffset = 0;
            var compData = data as CompletionData;
            if (compData == null || compData.SymbolType == null)
                return data.Text;

            // Non-whitespace characters become spaces, so continuation lines of a snippet line up
            // under the column where the snippet started.
            identation = CleanIdentation(identation);
            int identLength = identation.Length;

            switch (compData.SymbolType)
            {
                case SymbolTypeUsingKeyword:
                    // "using " is 6 characters, so the 9-character selection covers "namespace" on
                    // the same line.
                    selectStartColumn = identLength + 6; selectLength = 9;lineOffset = 0;
                    return String.Format(CultureInfo.InvariantCulture, @"using namespace;");

                case SymbolTypeNamespaceKeyword:
                    // "namespace " is 10 characters, so the selection covers "ns" three lines
                    // above the closing brace.
                    selectStartColumn = identLength + 10; selectLength = 2;lineOffset = -3;
                    return String.Format(CultureInfo.InvariantCulture, "namespace ns\n{0}{1}\n{0}\t\n{0}{2}", identation, "{", "}");

                case SymbolTypeForeachKeyword:
                    // "foreach(" is 8 characters and "var i in col" is 12, so the whole loop
                    // header between the parentheses is selected.
                    selectStartColumn = identLength + 8; selectLength = 12;lineOffset = -3;
                    return String.Format(CultureInfo.InvariantCulture, "foreach(var i in col)\n{0}{1}\n{0}\t\n{0}{2}", identation, "{", "}");

                case SymbolTypeIfKeyword:
                    // "if(" is 3 characters; the 10-character selection covers "expression".
                    selectStartColumn = identLength + 3; selectLength = 10;lineOffset = -3;

                    return String.Format(CultureInfo.InvariantCulture, "if(expression)\n{0}{1}\n{0}\t\n{0}{2}", identation, "{", "}");
                case SymbolTypeNamespace:
                    lineOffset = 0;
                    return string.Format(CultureInfo.InvariantCulture, "{0}", data.Text);

                case SymbolTypeTransformationKeyword:
                    // "transformation " is 15 characters; the 3-character selection covers "trx".
                    selectStartColumn = identLength + 15; selectLength = 3;lineOffset = -3;
                    return string.Format(CultureInfo.InvariantCulture, "transformation trx()\n{0}{1}\n{0}\t\n{0}{2}", identation, "{", "}");

                case SymbolTypeCloneKeyword:
                    // "Clone(" is 6 characters and "inDir, outDir" is 13. The snippet ends in a
                    // newline, leaving the caret one line below, hence lineOffset -1.
                    selectStartColumn = identLength + 6; selectLength = 13;lineOffset = -1;
                    return string.Format(CultureInfo.InvariantCulture, "Clone(inDir, outDir);\n");

                case SymbolTypeClass:
                    // Selects "var" after the type name and one space, e.g. "Foo var;" selects
                    // columns identLength+4 to identLength+7.
                    selectStartColumn = identLength + data.Text.Length + 1;
                    selectLength = 3; lineOffset = 0;
                    return string.Format(CultureInfo.InvariantCulture, "{0} var;", data.Text);

                case SymbolInstance:
                    lineOffset = 0;
                    return string.Format(CultureInfo.InvariantCulture, "{0}", data.Text);

                default:
                    return data.Text;
            }
        }

        /// <summary>
        /// Keeps tabs and spaces and replaces every other character with a space, so "ab\t" becomes
        /// "  \t" and the length stays the same.
        /// </summary>
        private static string CleanIdentation(IEnumerable<char> identation)
        {
            if (identation == null)
                return string.Empty;

            string ret = "";
            foreach (var ch in identation)
                if (ch == '\t' || ch == ' ')
                    ret += ch;
                else
                    ret += " ";

            return ret;
        }

        /// <summary>
        /// Depth 0 picks between keywords and namespace names; depth 1 picks between the
        /// transformation keyword and identifiers; deeper picks between statements and identifiers.
        /// Example: "using Foo" at the top level has no trailing ';', so it gives NameSpaceContext.
        /// </summary>
        public static ETrxContext InferCurrentContext(string previousText)
        {
            ETrxScope scope = LocateScope(previousText);

            switch (scope)
            {
                case ETrxScope.Global:
                    return AfterUsingOrExtendsOrNameSpaceKeyWord(previousText) ? ETrxContext.NameSpaceContext : ETrxContext.InitialContext;

                case ETrxScope.Transformation:
                    return AfterLBraceOrSemi(previousText) ? ETrxContext.StatementContext : ETrxContext.IdContext;

                case ETrxScope.Namespace:
                    return AfterTransformationKeywork(previousText) ? ETrxContext.IdContext : ETrxContext.TransformationContext;

                default:
                    return ETrxContext.Unknow;
            }
        }

        /// <summary>
        /// Braces are counted across the whole text, including any inside comments or strings.
        /// Depth 0 or less is Global, 1 is Namespace, and 2 or more is Transformation; e.g.
        /// "namespace a { transformation t() {" has depth 2.
        /// </summary>
        public static ETrxScope LocateScope(string previousText)
        {
            int bracketOpenCount = CountScopes(previousText, '{');
            int bracketCloseCount = CountScopes(previousText, '}');
            int scopeDepth = bracketOpenCount - bracketCloseCount;

            if (scopeDepth <= 0)
                return ETrxScope.Global;

            return scopeDepth == 1 ? ETrxScope.Namespace : ETrxScope.Transformation;
        }

        /// <summary>
        /// Counts every occurrence by searching again one position past each hit; an empty or
        /// brace-free text returns 0.
        /// </summary>
        private static int CountScopes(string previousText, char ch)
        {
            int count = 0;
            int index = 0;
            do
            {
                // IndexOf returns -1 when the character is absent, which ends the loop.
                index = previousText.IndexOf(ch, index);
                if (index >= 0)
                {
                    count++;
                    index++;
                }
            } while (index > 0);
            return count;
        }

        /// <summary>
        /// The last whitespace-separated token, with the padding spaces removed.
        /// </summary>
        public static string GetLastToken(string previousText)
        {
            return GetPreviousTokens(previousText, 1, 0).Trim();
        }

        /// <summary>
        /// Offset 1 skips the final token and returns the one before it.
        /// </summary>
        public static string GetSecondLastToken(string previousText)
        {
            return GetPreviousTokens(previousText, 1, 1).Trim();
        }

        /// <summary>
        /// The padded result lets " transformation " match only a whole token. "transformation
        /// Foo(" is true, but once two more tokens follow the keyword it drops out of the window
        /// and the result is false.
        /// </summary>
        public static bool AfterTransformationKeywork(string previousText)
        {
            return GetPreviousTokens(previousText, 2, 0).Contains(" transformation ");
        }

        /// <summary>
        /// Looks only at the last two tokens; a trailing ';' means the using or namespace statement
        /// is finished. So "using Foo" is true and "using Foo;" is false.
        /// </summary>
        public static bool AfterUsingOrExtendsOrNameSpaceKeyWord(string previousText)
        {
            string currentLine = GetPreviousTokens(previousText, 2, 0);

            if (currentLine.TrimEnd().EndsWith(";", StringComparison.Ordinal))
                return false;

            return currentLine.Contains(" namespace ") || currentLine.Contains(" using ");
        }

        public static bool AfterLBraceOrSemi(string previousText)
        {
            // Only the final token is tested, after trailing comment and blank lines are dropped,
            // so a "// note" line after "{" still counts as being after the brace.
            string currentLine = GetPreviousTokens(RemoveTrailingComments(previousText), 1, 0);

            return (currentLine.Trim().Contains("{")
                 || currentLine.TrimEnd().EndsWith(";", StringComparison.Ordinal)
                 || currentLine.TrimEnd().EndsWith("}", StringComparison.Ordinal));
        }

        /// <summary>
        /// Scans lines from the end and stops at the first one that is not blank or a "//" comment.
        /// Only the lines before that point are kept, each rejoined with AppendLine.
        /// </summary>
        private static string RemoveTrailingComments(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            string[] lines = text.Split('\n');

            int limit = lines.Length;

            // Removes trailing comments
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                if (!IsCommentLine(lines[i]))
                    break;

                limit = i;
            }

            for (int i = 0; i < limit; i++)
                sb.AppendLine(lines[i]);

            return sb.ToString();
        }

        /// <summary>
        /// Blank lines count as comment lines, so trailing blank lines are removed along with
        /// comments; Trim also strips any '\r' left by splitting on '\n'.
        /// </summary>
        private static bool IsCommentLine(string line)
        {
            string trimmedLine = line.Trim();
            if (String.IsNullOrEmpty(trimmedLine) || trimmedLine.StartsWith("//", StringComparison.Ordinal))
                return true;

            return false;
        }

        private static string GetPreviousTokens(string previousText, int tokenCount, int offset)
        {
            StringBuilder sb = new StringBuilder(64);
            // The result begins and ends with a space, so callers can search for " word " and
            // match whole tokens only.
            string[] tokens = previousText.Trim().Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            // Takes the last tokenCount tokens after skipping the final offset tokens; with 5
            // tokens, tokenCount 2 and offset 1 the start index is 2 and the loop stops before the
            // last token.
            int startIndex = tokens.Length - tokenCount - offset;

            // Clamped so that a text with fewer tokens than requested returns all of them instead
            // of indexing below zero.
            if (startIndex < 0)
                startIndex = 0;

            sb.Append(" ");
            for (int i = startIndex; i < tokens.Length - offset; i++)
            {
                sb.Append(tokens[i]);
                sb.Append(" ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Collects every using statement before the caret, in order and with duplicates kept,
        /// whatever the brace depth.
        /// </summary>
        private static IList<string> ExtractUsingNameSpaces(string previousText)
        {
            List<string> namespaces = new List<string>();
            foreach (Match match in RegUsingNs.Matches(previousText))
                namespaces.Add(match.Groups[2].Value);

            return namespaces;
        }

        private IEnumerable<CompletionData> GetAllNamespacesInProject()
        {
            foreach (string nameSpc in _resourceLocator.GetAllNamespacesInProject())
                yield return new CompletionData(nameSpc, 1, nameSpc, SymbolTypeNamespace);
        }

        /// <summary>
        /// First tries to resolve the current transformation in the model and, if that works,
        /// yields its formal parameters and stops. Otherwise it parses the last transformation
        /// header in the text, e.g. "transformation t(Foo a)" yields "a" described as "Foo a
        /// Transformation parameter".
        /// </summary>
        private IEnumerable<CompletionData> GetAccesibleVariables(string previousText)
        {
            TransformationDef currentTrx = LocateCurrentTrx(previousText);

            if (currentTrx != null)
            {
                foreach (FormalParam item in currentTrx.FormalParams)
                    yield return new CompletionData(item.Name, 3, item.Name + " transformation parameter", SymbolVariable);

                yield break;
            }

            MatchCollection matches = TrxParamsRegex.Matches(previousText);

            if (matches.Count > 0)
            {
                string parameters = matches[matches.Count - 1].Groups["params"].Value;
                // Each comma-separated piece must match a type followed by a name; pieces such as
                // the empty string from "()" fail and are skipped.
                string[] valiables = parameters.Split(',');
                foreach (string valiable in valiables)
                {
                    Match m = TrxParamRegex.Match(valiable);

                    if (!m.Success)
                        continue;

                    string paraName = m.Groups["param"].Value;
                    string paraType = m.Groups["type"].Value;

                    yield return
                        new CompletionData(paraName, 3, paraType + " " + paraName +
                                                        " Transformation parameter", SymbolVariable);
                }
            }
        }

        /// <summary>
        /// Uses the last transformation header before the caret and looks it up in the last
        /// declared namespace, which is null when no namespace declaration precedes. The result is
        /// returned only when exactly one definition matches.
        /// </summary>
        private TransformationDef LocateCurrentTrx(string previousText)
        {
            MatchCollection colection = TrxNameRegex.Matches(previousText);
            if (colection.Count > 0)
            {
                Match m = colection[colection.Count - 1];

                string trxName = m.Groups["name"].Value;

                string currentNamespace = LocateCurrentNamespace(previousText);
                IList<TransformationDef> refs = _resourceLocator.LocateModelElementByName<TransformationDef>(trxName, new List<string> { currentNamespace });
                if (refs != null && refs.Count == 1)
                    return refs[0];
            }

            return null;
        }

        private static string LocateCurrentNamespace(string previousText)
        {
            MatchCollection namespaceMatches = NamespaceRegex.Matches(previousText);

            // The last namespace declaration wins, since it is the nearest one before the caret.
            return namespaceMatches.Count > 0 ? namespaceMatches[namespaceMatches.Count - 1].Groups["name"].Value : null;
        }

        private IEnumerable<CompletionData> GetAccesibleTransformations(string previousText, IList<string> searchNamespaces)
        {
            foreach (TransformationDef item in _resourceLocator.LocateModelElementByType<TransformationDef>(searchNamespaces))
                yield return new CompletionData(item.Name, 5, item.Name, SymbolTransformation);
        }

        /// <summary>
        /// Uses the dictionary as a set of simple names, so the first type with a given name wins
        /// and later ones from other namespaces are dropped. Abstract types are skipped. The
        /// description shows the fully qualified name.
        /// </summary>
        private static IEnumerable<CompletionData> GetTypesCompletionData(IEnumerable<TypeDef> types, int imageIndex)
        {
            Dictionary<string, string> usedTypes = new Dictionary<string, string>();
            IList<CompletionData> completionDataCol = new List<CompletionData>();
            foreach (TypeDef type in types)
            {
                if (usedTypes.ContainsKey(type.Name) || type.Abstract)
                    continue;

                usedTypes[type.Name] = null;
                CompletionData data = new CompletionData(type.Name, imageIndex, string.Format(CultureInfo.InvariantCulture, "{0}", type.ElementInfo.FullQualifiedName), SymbolTypeClass);

                completionDataCol.Add(data);
            }

            return completionDataCol;
        }

        /// <summary>
        /// Unlike types, instances are not deduplicated, so equal names from different namespaces
        /// each produce an entry.
        /// </summary>
        private static IEnumerable<CompletionData> GetInstancesCompletionData(IEnumerable<Instance> instances, int imageIndex)
        {
            IList<CompletionData> completionDataCol = new List<CompletionData>();
            foreach (Instance instance in instances)
            {
                CompletionData data = new CompletionData(instance.Name, imageIndex, string.Format(CultureInfo.InvariantCulture, "{0}", instance.ElementInfo.FullQualifiedName), SymbolInstance);

                completionDataCol.Add(data);
            }

            return completionDataCol;
        }

        /// <summary>
        /// Returns how many characters in text equal ch; 0 for an empty string.
        /// </summary>
        private static int CountCharOcurrence(string text, char ch)
        {
            int cnt = 0;

            foreach (char c in text)
            {
                if (ch == c)
                    cnt++;
            }

            return cnt;
        }

        /// <summary>
        /// Builds one assignment line per property of a type that resolves to exactly one fully
        /// qualified name. Each line is followed by a newline and the given indentation, and
        /// optional properties are commented out. If there are zero or several matches, or no
        /// composite type, the result is empty.
        /// </summary>
        private string GetDefaultPropertiesFor(string typeName, string identation, string previousText)
        {
            IList<string> namespaces = ExtractUsingNameSpaces(previousText);

            IList<string> types = _resourceLocator.LocateUniqueFullQualifiedNamesForTypes(typeName, namespaces);

            if (types.Count != 1)
                return string.Empty;

            ICompositeType type = _resourceLocator.CompositeTypeProvider.GetType(types[0]);

            if (type == null)
                return string.Empty;

            StringBuilder builder = new StringBuilder();

            foreach (IProperty prop in type.TypeDefinitions)
            {
                string val = "value";

                // Case-insensitive, so "String" also gets "\"\"". The string and bool checks are
                // mutually exclusive, and every other type keeps "value".
                if (prop.Type.FullTypeName.Equals("string", StringComparison.OrdinalIgnoreCase))
                    val = "\"\"";

                if (prop.Type.FullTypeName.Equals("bool", StringComparison.OrdinalIgnoreCase))
                    val = "false";

                if (prop.Cardinality.IsUnivalued)
                {
                    if (prop.Cardinality.IsCompulsory)
                        builder.AppendFormat("{0}= {1};\n{2}", prop.Name, val, identation);
                    else
                        builder.AppendFormat("//{0}= {1}; // Optional \n{2}", prop.Name, val, identation);
                }
                else
                {
                    // Multivalued properties always get "ref", whatever their element type; e.g.
                    // an optional list property Items gives "//Items= ref; // Optional".
                    val = "ref";
                    if (prop.Cardinality.IsCompulsory)
                        builder.AppendFormat("{0}= {1};\n{2}", prop.Name, val, identation);
                    else
                        builder.AppendFormat("//{0}= {1}; // Optional \n{2}", prop.Name, val, identation);
                }
            }

            return builder.ToString();
        }
    }
}
