/*
 * Provides code completion for a language of namespaces, classes, enums and typed properties in an
 * ICSharpCode text editor. GenerateCompletionData takes the text before the caret, and
 * InferCurrentContext classifies it by brace depth and nearby tokens. Depending on the result, it
 * offers fixed keywords, project namespaces or the types of the current namespace. When an item is
 * chosen, InsertAction expands it through CreateSnippetToInsert into a template and selects the
 * template's placeholder word. All context checks are static and work on raw text, splitting on
 * whitespace and counting braces without parsing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Essential.Core;
using Essential.Model.EssentialLang;
using ICSharpCode.TextEditor;
using ICSharpCode.TextEditor.Gui.CompletionWindow;

namespace Essential.Editor.CodeCompletion
{
    public class MetaCodeCompletionProvider : ICompletionDataProvider
    {
        public MetaCodeCompletionProvider(ImageList imageList, IResourceLocator resourceLocator)
        {
            ImageList = imageList;
            _resourceLocator = resourceLocator;
        }
        /// <summary>
        /// Symbol-type tags for offered items; CreateSnippetToInsert switches on them to choose a
        /// template, so each value must stay distinct for its case label.
        /// </summary>
        private const string SymbolTypeNamespace = "NAMESPACE";
        private const string SymbolTypeClassKeyword = "CLASS";
        private const string SymbolTypeEnumKeyword = "ENUM";
        private const string SymbolTypeUsingKeyword = "USING KW";
        private const string SymbolTypeExtendsKeyword = "EXTENDS KW";
        private const string SymbolTypeNamespaceKeyword = "NAMESPACE KW";
        private const string SymbolTypePrimitiveType = "PRIMITIVETYPE KW";
        private const string SymbolTypeListType = "LIST KW";
        private const string SymbolTypeComposition = "COMPOSITION KW";
        private const string SymbolTypeDefinition = "DEFINITION";
        readonly IResourceLocator _resourceLocator;
        /// <summary>
        /// Captures a dotted name after 'namespace ', e.g. 'namespace Shop.Orders' gives ns =
        /// 'Shop.Orders'; the required space keeps the placeholder in 'using namespace;' from
        /// matching.
        /// </summary>
        readonly Regex _namespaceRegex = new Regex(@"namespace (?<ns>\w+(\.|\w+)*)", RegexOptions.Multiline | RegexOptions.Compiled);

        public ImageList ImageList { get; set; }

        /// <summary>
        /// Together with DefaultIndex -1, no item is preselected when the list opens.
        /// </summary>
        public string PreSelection { get { return null; } }

        public int DefaultIndex
        {
            get { return -1; }
        }

        /// <summary>
        /// Letters, digits and underscore extend the word being filtered; any other character
        /// inserts the selected item.
        /// </summary>
        public CompletionDataProviderKeyResult ProcessKey(char key)
        {
            if ((char.IsLetterOrDigit(key)) || (key == '_'))
            {
                return CompletionDataProviderKeyResult.NormalKey;
            }

            // key triggers insertion of selected items
            return CompletionDataProviderKeyResult.InsertionKey;
        }

        /// <summary>
        /// Expands the chosen item as a snippet: the caret moves back one position from
        /// insertionOffset, the current line up to that column becomes the indentation, and after
        /// insertion the template's placeholder is selected.
        /// </summary>
        public bool InsertAction(ICompletionData data, TextArea textArea, int insertionOffset, char key)
        {
            // Math.Min caps insertionOffset - 1 at the document length; previousText below uses
            // the same bound.
            textArea.Caret.Position = textArea.Document.OffsetToPosition(Math.Min(insertionOffset - 1, textArea.Document.TextLength));

            var doc = textArea.Document;
            var previousText = doc.GetText(0, Math.Min(insertionOffset - 1, textArea.Document.TextLength));

            var prevoiusLocation = doc.OffsetToPosition(insertionOffset - 1);
            var lineIdx = prevoiusLocation.Line;
            var lineSegment = doc.GetLineSegment(lineIdx);

            var lineText = doc.GetText(lineSegment);
            string identation;
            // Column 0 gives no indentation, a column past the line end takes the whole line,
            // otherwise the prefix up to the column; CleanIdentation later blanks any
            // non-whitespace in it.
            if (prevoiusLocation.Column <= 0)
            {
                identation = string.Empty;
            }
            else if (prevoiusLocation.Column >= lineText.Length)
            {
                identation = lineText;
            }
            else
            {
                identation = lineText.Substring(0, prevoiusLocation.Column);
            }

            int selectStartColumn;
            int selectLength;
            int lineOffset;

            // The out values give the placeholder's column and length and its line relative to the
            // caret line after insertion; -1 for column or length means nothing is selected.
            string textToInsert = CreateSnippetToInsert(data, previousText, identation, out selectStartColumn, out selectLength, out lineOffset);

            textArea.InsertString(textToInsert);

            // Lines are counted from the caret line after InsertString, which follows the
            // snippet's last newline; e.g. 'using namespace;\n' leaves the caret on the next line,
            // lineOffset -1 returns to the using line, and columns indent+6 to indent+15 select
            // 'namespace'.
            if (selectStartColumn != -1 && selectLength != -1)
            {
                var selectionstart = new TextLocation(selectStartColumn, textArea.Caret.Position.Line + lineOffset);
                var selectionEnd = new TextLocation(selectStartColumn + selectLength, textArea.Caret.Position.Line + lineOffset);

                textArea.SelectionManager.SetSelection(selectionstart, selectionEnd);
                // Leaving the caret at the selection end keeps it on the placeholder, so typing
                // replaces the selected word.
                textArea.Caret.Position = selectionEnd;
                textArea.Caret.UpdateCaretPosition();
            }

            return true;
        }

        /// <summary>
        /// Builds the item list for the caret position: the text from the document start to the
        /// caret is classified by InferCurrentContext, and each context maps to fixed keywords or
        /// looked-up names; IdContext and any other value yield an empty array.
        /// </summary>
        public ICompletionData[] GenerateCompletionData(string fileName, TextArea textArea, char charTyped)
        {
            var previousText = textArea.Document.GetText(0, textArea.Caret.Offset);

            var context = InferCurrentContext(charTyped, previousText);

            var completionData = new List<CompletionData>();
            switch (context)
            {
                // Outside any brace, only the three file-level keywords apply.
                case EMetaContext.InitialContext:
                    completionData.AddRange(new[]{
                        new CompletionData("using", 4, "Imports definitions from a namespace.", SymbolTypeUsingKeyword),
                        new CompletionData("extends", 4, "Extends a predefined model. Reuses all the definitions in the namespace.", SymbolTypeExtendsKeyword),
                        new CompletionData("namespace", 4, "Defines a namespace for definitions", SymbolTypeNamespaceKeyword)      
                    });
                    break;
                // After using, extends or namespace, every namespace the resource locator returns
                // for the project is offered.
                case EMetaContext.NameSpaceContext:
                    completionData.AddRange(GetAvailableNamespaces());
                    break;
                case EMetaContext.ClassContext:
                    completionData.AddRange(new[]{
                        new CompletionData("class", 4, "Defines a new class", SymbolTypeClassKeyword),
                        new CompletionData("enum", 4, "Defines a new enumeration", SymbolTypeEnumKeyword)
                    });
                    break;
                // At the start of a member inside a class body: primitive types, composition and
                // List<, followed by the types declared in the current namespace.
                case EMetaContext.PropertyDeclarationContext:
                    completionData.AddRange(new[]{
                        new CompletionData("string", 2, "String primitive type.", SymbolTypePrimitiveType),
                        new CompletionData("bool", 2, "Bool primitive type.", SymbolTypePrimitiveType),
                        new CompletionData("composition", 4, "Composition keyword.", SymbolTypeComposition),
                        new CompletionData("date", 2, "Date primitive type.", SymbolTypePrimitiveType),
                        new CompletionData("decimal", 2, "Decimal primitive type.", SymbolTypePrimitiveType),
                        new CompletionData("int", 2, "Int primitive type.", SymbolTypePrimitiveType),
                        new CompletionData("long", 2, "Long primitive type.", SymbolTypePrimitiveType),
                        new CompletionData("List<", 2, "List keyworkd.", SymbolTypeListType)
                    });
                    completionData.AddRange(GetLocalClassTypes(previousText));
                    break;
                // A name is being typed here, so nothing is offered.
                case EMetaContext.IdContext:
                    break;
                default:
                    break;
            }

            return completionData.ToArray();
        }

        

        /// <summary>
        /// Offers each TypeDef the resource locator finds in the namespace declared last before the
        /// caret; without any namespace declaration in the text, the list is empty and the locator
        /// is not queried.
        /// </summary>
        private IEnumerable<CompletionData> GetLocalClassTypes(string previousText)
        {
            var ns = GetCurrentNamespace(previousText);
            if (ns == null)
            {
                return new List<CompletionData>();
            }
            return _resourceLocator.LocateModelElementByType<TypeDef>(new [] { ns })
                            .Select(ty => new CompletionData(ty.Name, 2, "Type: " + ty.Name, SymbolTypeDefinition))
                            .ToList();
        }

        /// <summary>
        /// The last match is the namespace declaration nearest before the caret, even when its
        /// block is already closed; null when there is none.
        /// </summary>
        private string GetCurrentNamespace(string previousText)
        {
            var matches = _namespaceRegex.Matches(previousText);
            if (matches.Count > 0)
            {
                return matches[matches.Count - 1].Groups["ns"].Value;
            }
            return null;
        }

        private IEnumerable<CompletionData> GetAvailableNamespaces()
        {
            return _resourceLocator.GetAllNamespacesInProject()
                            .Select(ns => new CompletionData(ns, 1, "Namespace: " + ns, SymbolTypeNamespace))
                            .ToList();
        }

        /// <summary>
        /// Returns the text to insert and, through the out values, where its placeholder lies. The
        /// first line starts where the caret already is, so columns add the indentation length, and
        /// later lines repeat the indentation.
        /// </summary>
        private static string CreateSnippetToInsert(ICompletionData data,
                                                    string previousText,
                                                    string identation,
                                                    out int selectStartColumn,
                                                    out int selectLength,
                                                    out int lineOffset)
        {
            // These defaults mean plain insertion with no selection; items that are not
            // CompletionData or carry no symbol type keep them.
            selectStartColumn = -1;
            selectLength = -1;
            lineOffset = 0;
            var compData = data as CompletionData;
            if (compData == null || compData.SymbolType == null)
            {
                return data.Text;
            }
            identation = CleanIdentation(identation);
            var idLenth = identation.Length;

            switch (compData.SymbolType)
            {
                case SymbolTypeUsingKeyword:
                    lineOffset = -1;
                    selectStartColumn = idLenth + 6;
                    selectLength = 9;
                    return
                        string.Format(CultureInfo.InvariantCulture,
                                      "using namespace;\n");

                // 'extends ' is 8 characters, so columns indent+8 to indent+17 select 'namespace'.
                case SymbolTypeExtendsKeyword:
                    lineOffset = -1;
                    selectStartColumn = idLenth + 8;
                    selectLength = 9;
                    return
                        string.Format(CultureInfo.InvariantCulture,
                                      "extends namespace;\n");
                // Four newlines leave the caret below the closing brace, so lineOffset -4 returns
                // to the 'namespace ns' line, where columns indent+10 to indent+12 select 'ns';
                // the body line gets an extra tab.
                case SymbolTypeNamespaceKeyword:
                    selectStartColumn = idLenth + 10;
                    selectLength = 2;
                    lineOffset = -4;

                    return
                        string.Format(CultureInfo.InvariantCulture,
                                      "namespace ns\n{0}{1}\n{0}\t\n{0}{2}\n", identation, '{', '}');

                // A zero-length selection on the next line at the indentation column moves the
                // caret down one line after the name is inserted.
                case SymbolTypeNamespace:
                    lineOffset = 1;

                    selectStartColumn = idLenth;
                    selectLength = 0;
                    return
                        string.Format(CultureInfo.InvariantCulture,
                                      "{0}", data.Text);

                // E.g. 'int' gives 'int property;', where column indent+4 with length 8 selects
                // 'property'; the indentation written after the newline starts the next member
                // line.
                case SymbolTypePrimitiveType:
                    lineOffset = -1;

                    selectStartColumn = idLenth + data.Text.Length + 1;
                    selectLength = 8;
                    return
                        string.Format(CultureInfo.InvariantCulture,
                                      "{0} property;\n{1}", data.Text, identation);

                // data.Text already ends with '<', so 'List<' followed by 'type> property;' puts
                // 'type' at indent+5 for 4 characters.
                case SymbolTypeListType:
                    lineOffset = -1;

                    selectStartColumn = idLenth + data.Text.Length;
                    selectLength = 4;
                    return
                        string.Format(CultureInfo.InvariantCulture,
                                      "{0}type> property;\n{1}", data.Text, identation);
                // 'composition' (11 characters) plus ' List<' (6) puts the selected 'type' at
                // indent+17.
                case SymbolTypeComposition:
                    lineOffset = -1;

                    selectStartColumn = idLenth + data.Text.Length + 6;
                    selectLength = 4;
                    return
                        string.Format(CultureInfo.InvariantCulture,
                                      "{0} List<type> property;\n{1}", data.Text, identation);
                // Type names are inserted as they are; the selection values stay -1, so nothing is
                // selected.
                case SymbolTypeDefinition:
                    lineOffset = 0;
                    return
                        string.Format(CultureInfo.InvariantCulture,
                                      "{0}", data.Text);

                // A header plus an indented brace block: four newlines precede the final
                // indentation, so lineOffset -4 reaches the header, and column indent+length+1
                // selects 'name', e.g. indent+6 after 'class'.
                case SymbolTypeClassKeyword:
                case SymbolTypeEnumKeyword:
                    selectStartColumn = idLenth + data.Text.Length + 1;
                    selectLength = 4;
                    lineOffset = -4;
                    return
                        string.Format(CultureInfo.InvariantCulture,
                                      "{0} name\n{1}{2}\n{1}\t\n{1}{3}\n{1}", data.Text, identation, '{', '}');
                default:
                    return data.Text;
            }
        }

        /// <summary>
        /// Turns a line prefix into indentation of the same character count: tabs and spaces are
        /// kept and every other character becomes a space, so later snippet lines line up under the
        /// column where the item was typed; e.g. '\tfoo' gives '\t   ', and null gives an empty
        /// string.
        /// </summary>
        private static string CleanIdentation(IEnumerable<char> identation)
        {
            if (identation == null)
            {
                return string.Empty;
            }

            var chBuilder = "";
            foreach (var ch in identation)
            {
                if (ch == '\t' || ch == ' ')
                {
                    chBuilder += ch;
                    continue;
                }

                chBuilder += " ";
            }
            return chBuilder;
        }

        /// <summary>
        /// Chooses the context in two steps: LocateScope gives the brace depth, then token checks
        /// on the text before the caret refine it.
        /// </summary>
        public static EMetaContext InferCurrentContext(char key, string previousText)
        {
            var scope = LocateScope(previousText);
            switch (scope)
            {
                case EMetaScope.Global:
                    // At file level, a using, extends or namespace statement still lacking its ';'
                    // asks for a namespace name.
                    if (AfterUsingOrExtendsOrNameSpaceKeyWord(previousText))
                    {
                        return EMetaContext.NameSpaceContext;
                    }

                    return EMetaContext.InitialContext;

                case EMetaScope.Namespace:
                    // In a namespace body, 'class' among the last two tokens means the class name
                    // is being typed, e.g. after '... class Or'.
                    if (AfterClassKeywork(previousText))
                    {
                        return EMetaContext.IdContext;
                    }
                    return EMetaContext.ClassContext;

                case EMetaScope.Class:
                    // In a class body, a last token containing '{' or ';' starts a new member,
                    // e.g. after 'int id;'; otherwise a name is being typed, e.g. after 'int'.
                    if (AfterLBraceOrSemi(previousText))
                    {
                        return EMetaContext.PropertyDeclarationContext;
                    }

                    return EMetaContext.IdContext;
            }
            return EMetaContext.Unknow;
        }

        /// <summary>
        /// Treats the count of '{' minus the count of '}' as nesting depth: 0 or less is global, 1
        /// is a namespace body, 2 or more a class body; e.g. 'namespace A { class B {' has depth 2,
        /// giving Class.
        /// </summary>
        public static EMetaScope LocateScope(string previousText)
        {
            var lbraceCount = CountScopes(previousText, '{');
            var rbraceCount = CountScopes(previousText, '}');

            var counted = lbraceCount - rbraceCount;
            if (counted <= 0)
            {
                return EMetaScope.Global;
            }

            if (counted == 1)
            {
                return EMetaScope.Namespace;
            }

            return EMetaScope.Class;
        }

        /// <summary>
        /// Counts occurrences of ch, a match at index 0 included.
        /// </summary>
        private static int CountScopes(string previousText, char ch)
        {
            // The loop ends when IndexOf returns -1; after a match at the last index, startIndex
            // equals the length, which IndexOf accepts and answers with -1, e.g. '{a{' counts 2
            // and an empty string 0.
            var count = 0;
            var startIndex = 0;
            do
            {
                startIndex = previousText.IndexOf(ch, startIndex);
                if (startIndex >= 0)
                {
                    count++;
                    startIndex++;
                }
            } while (startIndex > 0);

            return count;
        }

        /// <summary>
        /// The final whitespace-separated token, or an empty string for blank text.
        /// </summary>
        public static string GetLastToken(string previousText)
        {
            return GetPreviousTokens(previousText, 1, 0).Trim();
        }

        /// <summary>
        /// The token before the last one; with a single token the result is empty, because the
        /// start index clamps to 0 and the loop runs no times.
        /// </summary>
        public static string GetSecondLastToken(string previousText)
        {
            return GetPreviousTokens(previousText, 1, 1).Trim();
        }
        /// <summary>
        /// The padding from GetPreviousTokens makes ' class ' match only a whole token among the
        /// last two, so 'subclass' does not count.
        /// </summary>
        public static bool AfterClassKeywork(string previousText)
        {
            if (GetPreviousTokens(previousText, 2, 0).Contains(" class "))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Looks at the last two tokens, where a trailing ';' means the statement is complete; e.g.
        /// 'using Core;' gives ' using Core; ', which ends with ';' after TrimEnd and returns
        /// false, while 'using Co' returns true.
        /// </summary>
        public static bool AfterUsingOrExtendsOrNameSpaceKeyWord(string previousText)
        {
            var lineText = GetPreviousTokens(previousText, 2, 0);
            if (lineText.TrimEnd().EndsWith(";", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (lineText.Contains(" namespace ") ||
                lineText.Contains(" using ") ||
                lineText.Contains(" extends "))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks only the last token, by substring, because tokens split on whitespace alone, so
        /// 'B{' or 'name;' also count.
        /// </summary>
        public static bool AfterLBraceOrSemi(string previousText)
        {
            var lineText = GetPreviousTokens(previousText, 1, 0);
            if (lineText.Contains("{") || lineText.Contains(";"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins tokenCount whitespace-separated tokens that end offset tokens before the last,
        /// with a leading space and a space after each, so callers can search for ' word '; e.g.
        /// 'namespace A { class Foo' with 2 and 0 gives ' class Foo '. A start before the first
        /// token clamps to 0, and when offset reaches the token count the result is a single space.
        /// </summary>
        private static string GetPreviousTokens(string previousText, int tokenCount, int offset)
        {
            var builder = new StringBuilder(64);
            var pieces = previousText.Trim()
                                     .Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            // Set the initial index.
            var startFrom = pieces.Length - tokenCount - offset;
            if (startFrom < 0)
            {
                startFrom = 0;
            }

            builder.Append(" ");
            for (; startFrom < pieces.Length - offset; startFrom++)
            {
                builder.Append(pieces[startFrom]);
                builder.Append(" ");
            }

            return builder.ToString();
        }
    }

}
