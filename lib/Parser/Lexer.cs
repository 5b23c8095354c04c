/*
 * Turns source text into tokens, tracking offset, line and column as it goes. NextToken skips
 * blanks and comments, then reads one identifier, number, string or symbol. Each token is opened
 * with Begin before reading and closed with Finish after, so it covers exactly the characters
 * consumed. Lexical errors go straight to the IErrorReporter with a SourceLocation built from the
 * token. Tokenize collects tokens up to the end-of-file token, which is always last, and drops the
 * nulls returned for unknown characters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Essential.Core;

namespace Essential.Parser
{
	public enum TokenKind
	{
		Identifier,
		Number,
		String,
		Symbol,
		EndOfFile
	}

	public class Token
	{
		public TokenKind Kind { get; set; }

		/// <summary>
		/// The token's text; for a string, its value without quotes and escapes.
		/// </summary>
		public string Text { get; set; }

		public int Offset { get; set; }

		public int Length { get; set; }

		public int Line { get; set; }

		public int Column { get; set; }

		public int EndLine { get; set; }

		public int EndColumn { get; set; }

		/// <summary>
		/// Only symbols and identifiers can match, so a string literal whose text is "class" never
		/// passes for the keyword.
		/// </summary>
		public bool Is(string text)
		{
			return (Kind == TokenKind.Symbol || Kind == TokenKind.Identifier) && Text == text;
		}

		public string Describe()
		{
			// Used in messages: end of file is spelled out and a string gets its quotes back, so
			// Text abc shows as "abc".
			return Kind == TokenKind.EndOfFile ? "end of file" : Kind == TokenKind.String ? "\"" + Text + "\"" : Text;
		}
	}

	/// <summary>
	/// Splits a text into identifiers, numbers, strings and symbols; skips blanks and // and /* */
	/// comments. Positions are 1-based.
	/// </summary>
	public class Lexer
	{
		/// <summary>
		/// Two-character operators are tried before the single-character set, so "==" becomes one
		/// token rather than two '=' tokens.
		/// </summary>
		private static readonly string[] Symbols = { "==", "!=", "&&", "||" };
		private const string SingleSymbols = "{}();:?<>=,[].+!-*/";

		private readonly string _text;
		private readonly string _fileName;
		private readonly IErrorReporter _reporter;
		/// <summary>
		/// _pos is a 0-based offset into _text, while _line and _column are 1-based; Step advances
		/// all three together.
		/// </summary>
		private int _pos;
		private int _line = 1;
		private int _column = 1;

		public Lexer(string fileName, string text, IErrorReporter reporter)
		{
			_fileName = fileName;
			// Null text is read as empty and yields only an end-of-file token.
			_text = text ?? string.Empty;
			_reporter = reporter;
		}

		public int Position
		{
			get { return _pos; }
		}

		public int Line
		{
			get { return _line; }
		}

		public int Column
		{
			get { return _column; }
		}

		public bool AtEnd
		{
			get { return _pos >= _text.Length; }
		}

		public char CurrentChar
		{
			get { return AtEnd ? '\0' : _text[_pos]; }
		}

		public bool LookingAt(string s)
		{
			return string.CompareOrdinal(_text, _pos, s, 0, s.Length) == 0;
		}

		public string Peek(int count)
		{
			// The count is clamped to what remains: with 2 characters left, Peek(5) returns those
			// 2.
			return _text.Substring(_pos, Math.Min(count, _text.Length - _pos));
		}

		public void Step()
		{
			// Step does not check bounds, so callers test AtEnd first; Step(count) stops early at
			// the end.
			if (_text[_pos] == '\n')
			{
				_line++;
				_column = 1;
			}
			else
			{
				_column++;
			}
			_pos++;
		}

		public void Step(int count)
		{
			for (int i = 0; i < count && !AtEnd; i++) Step();
		}

		public List<Token> Tokenize()
		{
			var tokens = new List<Token>();
			Token token;
			do
			{
				token = NextToken();
				// Null marks an unknown character that was already reported. The loop runs until
				// the end-of-file token, which is added, so the list is never empty.
				if (token != null) tokens.Add(token);
			} while (token == null || token.Kind != TokenKind.EndOfFile);
			return tokens;
		}

		/// <summary>
		/// Skips blanks and comments; an unterminated block comment is reported.
		/// </summary>
		public void SkipBlanksAndComments()
		{
			while (!AtEnd)
			{
				if (char.IsWhiteSpace(CurrentChar))
				{
					Step();
				}
				else if (LookingAt("//"))
				{
					while (!AtEnd && CurrentChar != '\n') Step();
				}
				else if (LookingAt("/*"))
				{
					var start = Begin();
					Step(2);
					while (!AtEnd && !LookingAt("*/")) Step();
					if (AtEnd)
					{
						Report(Finish(start, TokenKind.Symbol, "/*"), "Unterminated comment: '*/' expected");
						// The text is exhausted here, so NextToken then yields end of file.
						return;
					}
					Step(2);
				}
				else
				{
					return;
				}
			}
		}

		/// <summary>
		/// The next token, or null when an unknown character was reported and skipped.
		/// </summary>
		public Token NextToken()
		{
			SkipBlanksAndComments();
			// Begin is called after skipping, so token positions exclude leading blanks and
			// comments.
			var start = Begin();
			if (AtEnd)
			{
				return Finish(start, TokenKind.EndOfFile, string.Empty);
			}
			char ch = CurrentChar;
			if (char.IsLetter(ch) || ch == '_')
			{
				while (!AtEnd && (char.IsLetterOrDigit(CurrentChar) || CurrentChar == '_')) Step();
				return Finish(start, TokenKind.Identifier, _text.Substring(start.Offset, _pos - start.Offset));
			}
			if (char.IsDigit(ch))
			{
				while (!AtEnd && char.IsDigit(CurrentChar)) Step();
				// A fraction is taken only when a digit follows the dot. "3.14" is one number,
				// while "3.x" gives Number 3, Symbol "." and Identifier x. A leading '-' is always
				// a separate symbol.
				if (CurrentChar == '.' && _pos + 1 < _text.Length && char.IsDigit(_text[_pos + 1]))
				{
					Step();
					while (!AtEnd && char.IsDigit(CurrentChar)) Step();
				}
				return Finish(start, TokenKind.Number, _text.Substring(start.Offset, _pos - start.Offset));
			}
			if (ch == '"')
			{
				return ReadString(start);
			}
			foreach (var symbol in Symbols)
			{
				if (LookingAt(symbol))
				{
					Step(symbol.Length);
					return Finish(start, TokenKind.Symbol, symbol);
				}
			}
			// The character is consumed before being checked, so an unknown one is skipped with a
			// one-character span. Otherwise NextToken would stop on it again at every call.
			Step();
			if (SingleSymbols.IndexOf(ch) >= 0)
			{
				return Finish(start, TokenKind.Symbol, ch.ToString());
			}
			Report(Finish(start, TokenKind.Symbol, ch.ToString()), "Unexpected character '{0}'", ch.ToString());
			return null;
		}

		private Token ReadString(Token start)
		{
			var sb = new StringBuilder();
			Step();
			// A newline also ends the string, so strings cannot span lines.
			while (!AtEnd && CurrentChar != '"' && CurrentChar != '\n')
			{
				// After a backslash, n, t and r are translated and any other character is kept, so
				// \" gives a quote and \\ a backslash. A backslash that is the last character of
				// the text is kept as-is.
				if (CurrentChar == '\\' && _pos + 1 < _text.Length)
				{
					Step();
					char escaped = CurrentChar;
					sb.Append(escaped == 'n' ? '\n' : escaped == 't' ? '\t' : escaped == 'r' ? '\r' : escaped);
				}
				else
				{
					sb.Append(CurrentChar);
				}
				Step();
			}
			// The read stopped at a newline or at the end of the text. The partial token is still
			// returned, and the newline is not consumed.
			if (CurrentChar != '"')
			{
				var token = Finish(start, TokenKind.String, sb.ToString());
				Report(token, "Unterminated string: '\"' expected");
				return token;
			}
			// The closing quote is consumed, so Length counts both quotes while Text has neither:
			// "ab" gives Length 4 and Text ab.
			Step();
			return Finish(start, TokenKind.String, sb.ToString());
		}

		public Token Begin()
		{
			return new Token { Offset = _pos, Line = _line, Column = _column };
		}

		/// <summary>
		/// Fills in and returns the same token that Begin created. EndLine and EndColumn point one
		/// past the last character.
		/// </summary>
		public Token Finish(Token start, TokenKind kind, string text)
		{
			start.Kind = kind;
			start.Text = text;
			start.Length = _pos - start.Offset;
			start.EndLine = _line;
			start.EndColumn = _column;
			return start;
		}

		public void Report(Token token, string message, params object[] args)
		{
			// The message is formatted only when arguments are given, so braces in a plain message
			// are not read as placeholders.
			_reporter.ReportError(Location(token, token), args.Length == 0 ? message : Format(message, args));
		}

		public SourceLocation Location(Token first, Token last)
		{
			return new SourceLocation(_fileName, Span(first, last));
		}

		public static SourceSpan Span(Token first, Token last)
		{
			// The span runs from the first token's offset to the end of the last and is at least
			// 1. With first at offset 10 and last at offset 14 with length 3, the length is 7; a
			// lone end-of-file token gives 1.
			int length = Math.Max(1, last.Offset + last.Length - first.Offset);
			// For end of file the end column is pushed one further, so the span covers one column
			// to match its length of 1.
			return new SourceSpan(new SourcePoint(first.Line, first.Column),
				new SourcePoint(last.EndLine, last.Kind == TokenKind.EndOfFile ? last.EndColumn + 1 : last.EndColumn), length);
		}

		public static string Format(string format, params object[] args)
		{
			// The invariant culture keeps numbers in messages independent of the user's locale.
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}
	}
}
