/*
 * Reads a template group with the lexer character by character rather than the token list. It
 * accepts an optional 'group Name;' header, then templates written as name(params) ::= followed by
 * a '<<...>>' or quoted body. Body text is kept as written. Each '<name(' or '<prefix:name('
 * inside a body is recorded as a call of name, with a span over just the name. A broken template
 * is reported and dropped, and scanning resumes at the next line that looks like a template start.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Essential.Core;
using Essential.Model.StringTemplate;

namespace Essential.Parser
{
	/// <summary>
	/// Parses template groups (.stg, .sta): the group header and each template's name, parameters
	/// and calls of other templates. Rendering is StringTemplate's own.
	/// </summary>
	public class StringTemplateParser2 : ParserBase, IParser2
	{
		private static readonly Regex CallRegex = new Regex(@"^<(?:[\w.]+:)?(\w+)\(", RegexOptions.Compiled);

		/// <summary>
		/// The group name defaults to the file name without extension, e.g. 'views' for
		/// 'views.stg', and the header's name replaces it.
		/// </summary>
		public IModel Parse(string fileName, string input, IErrorReporter errorReporter)
		{
			FileName = fileName;
			Reporter = errorReporter ?? new PegErrorReporter();
			Lexer = new Lexer(fileName, input, Reporter);
			var group = new STGroup { FileName = fileName, Name = Path.GetFileNameWithoutExtension(fileName ?? string.Empty) };
			var names = new HashSet<string>();
			var first = Lexer.NextToken();
			if (first != null && first.Is("group"))
			{
				var name = Lexer.NextToken();
				if (name == null || name.Kind != TokenKind.Identifier)
				{
					Report(name ?? first, "group name expected");
				}
				else
				{
					group.Name = name.Text;
					Semicolon(name);
				}
				first = Lexer.NextToken();
			}
			while (first != null && first.Kind != TokenKind.EndOfFile)
			{
				if (first.Kind != TokenKind.Identifier)
				{
					Report(first, "template name expected");
				}
				else
				{
					var template = ParseTemplate(first);
					if (template == null)
					{
						SkipToNextTemplate();
					}
					else
					{
						// A duplicate is reported but still added, so both copies reach the group.
						if (!names.Add(template.Name))
						{
							Report(first, "Duplicate template '{0}'", template.Name);
						}
						group.Templates.Add(template);
					}
				}
				first = Lexer.NextToken();
			}
			// The group spans from the first character to where the lexer stopped.
			group.Span = new SourceSpan(new SourcePoint(1, 1), new SourcePoint(Lexer.Line, Lexer.Column), Lexer.Position);
			return group;
		}

		private void Semicolon(Token after)
		{
			Lexer.SkipBlanksAndComments();
			if (Lexer.CurrentChar == ';')
			{
				Lexer.Step();
				return;
			}
			Report(after, "';' expected after the group name");
		}

		private STTemplate ParseTemplate(Token nameToken)
		{
			var template = new STTemplate { Name = nameToken.Text, FileName = FileName };
			var token = Lexer.NextToken();
			if (token == null || !token.Is("("))
			{
				Report(token ?? nameToken, "'(' expected");
				return null;
			}
			token = Lexer.NextToken();
			while (token != null && token.Kind == TokenKind.Identifier)
			{
				template.Parameters.Add(token.Text);
				token = Lexer.NextToken();
				// The comma between parameters is optional: '(a b)' reads the same as '(a, b)'.
				if (token != null && token.Is(",")) token = Lexer.NextToken();
			}
			if (token == null || !token.Is(")"))
			{
				Report(token ?? nameToken, "')' expected");
				return null;
			}
			Lexer.SkipBlanksAndComments();
			if (!Lexer.LookingAt("::="))
			{
				var at = Lexer.Begin();
				Report(Lexer.Finish(at, TokenKind.Symbol, Lexer.CurrentChar.ToString()), "'::=' expected");
				return null;
			}
			Lexer.Step(3);
			Lexer.SkipBlanksAndComments();
			var bodyStart = Lexer.Begin();
			string close;
			if (Lexer.LookingAt("<<"))
			{
				close = ">>";
			}
			else if (Lexer.CurrentChar == '"')
			{
				close = "\"";
			}
			else
			{
				Report(Lexer.Finish(Lexer.Begin(), TokenKind.Symbol, Lexer.CurrentChar.ToString()), "'<<' or '\"' expected");
				return null;
			}
			Lexer.Step(close.Length == 2 ? 2 : 1);
			var body = new System.Text.StringBuilder();
			while (!Lexer.AtEnd && !Lexer.LookingAt(close))
			{
				// In a quoted body a backslash and the character after it are copied as they are,
				// so '\"' does not end the body.
				if (close == "\"" && Lexer.CurrentChar == '\\')
				{
					body.Append(Lexer.CurrentChar);
					Lexer.Step();
					if (Lexer.AtEnd) break;
				}
				if (Lexer.CurrentChar == '<')
				{
					// Only the next 200 characters are matched. The '<' and any 'prefix:' are
					// copied first, then the name is copied and recorded, e.g. 'row' for
					// '<base:row('.
					var m = CallRegex.Match(Lexer.Peek(200));
					if (m.Success)
					{
						body.Append(Lexer.Peek(m.Groups[1].Index));
						Lexer.Step(m.Groups[1].Index);
						var refToken = Lexer.Begin();
						Lexer.Step(m.Groups[1].Length);
						Lexer.Finish(refToken, TokenKind.Identifier, m.Groups[1].Value);
						template.Calls.Add(new STTemplateRef { Name = refToken.Text, FileName = FileName, Span = Lexer.Span(refToken, refToken) });
						body.Append(refToken.Text);
						continue;
					}
				}
				body.Append(Lexer.CurrentChar);
				Lexer.Step();
			}
			if (Lexer.AtEnd)
			{
				// The error points at the opening delimiter, sized to its width.
				var open = Lexer.Finish(bodyStart, TokenKind.Symbol, close == ">>" ? "<<" : "\"");
				open.Length = close.Length;
				open.EndLine = open.Line;
				open.EndColumn = open.Column + close.Length;
				Report(open, "Unterminated template body: '{0}' expected", close);
				return null;
			}
			var closeToken = Lexer.Begin();
			Lexer.Step(close.Length);
			template.Body = body.ToString();
			template.Span = Lexer.Span(nameToken, Lexer.Finish(closeToken, TokenKind.Symbol, close));
			return template;
		}

		private static readonly Regex TemplateStart = new Regex(@"^\w+\s*\(", RegexOptions.Compiled);

		/// <summary>
		/// After an error: skips a '&lt;&lt; &gt;&gt;' body and goes on at the next line that
		/// starts a template.
		/// </summary>
		private void SkipToNextTemplate()
		{
			while (!Lexer.AtEnd)
			{
				if (Lexer.LookingAt("<<"))
				{
					while (!Lexer.AtEnd && !Lexer.LookingAt(">>")) Lexer.Step();
					Lexer.Step(2);
					continue;
				}
				// Resumes only right after a newline, when the next line starts with a word
				// followed by '('.
				bool lineStart = Lexer.CurrentChar == '\n';
				Lexer.Step();
				if (lineStart && TemplateStart.IsMatch(Lexer.Peek(200))) return;
			}
		}

		private void Report(Token token, string message, params object[] args)
		{
			Lexer.Report(token, message, args);
		}
	}
}
