using System;
using System.Collections.Generic;
using System.Text;
using Essential.Core;
using Essential.Model;

namespace Essential.Parser
{
	/// <summary>
	/// Thrown after a syntax error has been reported; the parser recovers where it is caught.
	/// </summary>
	public class ParseException : Exception
	{
	}

	/// <summary>
	/// Token stream helpers shared by the hand-written parsers.
	/// </summary>
	public abstract class ParserBase
	{
		protected List<Token> Tokens;
		protected int Pos;
		protected string FileName;
		protected IErrorReporter Reporter;
		protected Lexer Lexer;

		public void CreateParser()
		{
		}

		protected void Start(string fileName, string input, IErrorReporter reporter)
		{
			FileName = fileName;
			Reporter = reporter ?? new PegErrorReporter();
			Lexer = new Lexer(fileName, input, Reporter);
			Tokens = Lexer.Tokenize();
			Pos = 0;
		}

		protected Token Current
		{
			get { return Tokens[Pos]; }
		}

		protected Token Previous
		{
			get { return Tokens[Math.Max(0, Pos - 1)]; }
		}

		protected Token PeekAt(int ahead)
		{
			return Tokens[Math.Min(Tokens.Count - 1, Pos + ahead)];
		}

		protected bool AtEnd
		{
			get { return Current.Kind == TokenKind.EndOfFile; }
		}

		protected Token Advance()
		{
			var token = Current;
			if (!AtEnd) Pos++;
			return token;
		}

		protected bool Is(string text)
		{
			return Current.Is(text);
		}

		protected bool Accept(string text)
		{
			if (!Is(text)) return false;
			Advance();
			return true;
		}

		protected Token Expect(string text)
		{
			if (Is(text)) return Advance();
			throw Error("'{0}' expected", text);
		}

		protected Token ExpectIdentifier()
		{
			if (Current.Kind == TokenKind.Identifier) return Advance();
			throw Error("identifier expected");
		}

		/// <summary>
		/// A qualified name A.B.C.
		/// </summary>
		protected string ParseQName()
		{
			var sb = new StringBuilder(ExpectIdentifier().Text);
			while (Is(".") && PeekAt(1).Kind == TokenKind.Identifier)
			{
				Advance();
				sb.Append('.').Append(Advance().Text);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reports "what was expected" at the current token.
		/// </summary>
		protected ParseException Error(string expected, params object[] args)
		{
			Reporter.ReportError(Lexer.Location(Current, Current), Lexer.Format(expected, args) + ", found '" + Current.Describe() + "'");
			return new ParseException();
		}

		protected T Finish<T>(T element, Token first) where T : ModelElement
		{
			element.FileName = FileName;
			element.Span = Lexer.Span(first, Previous);
			return element;
		}

		/// <summary>
		/// Skips to the next ';' (taken), a '}' (left for the enclosing list) or over a whole
		/// '{ }' block; always moves at least one token unless at '}' or the end.
		/// </summary>
		protected void Recover(int startPos)
		{
			while (!AtEnd)
			{
				if (Is(";"))
				{
					Advance();
					return;
				}
				if (Is("}"))
				{
					if (Pos == startPos) Advance();
					return;
				}
				if (Is("{"))
				{
					SkipBlock();
					return;
				}
				Advance();
			}
		}

		private void SkipBlock()
		{
			int depth = 0;
			while (!AtEnd)
			{
				if (Is("{")) depth++;
				if (Is("}")) depth--;
				Advance();
				if (depth == 0) return;
			}
		}
	}
}
