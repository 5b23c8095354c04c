/*
 * Recursive-descent parser over the shared token stream for transformation and control files:
 * top-level usings and namespaces, with each namespace a list of transformations that have typed
 * parameters and a block body. Every node gets its file and span from Finish, running from its
 * first token to the last one consumed. Each list level catches ParseException and calls Recover,
 * so a syntax error drops only the item being parsed and parsing goes on with the next.
 */
using System.Globalization;
using Essential.Core;
using Essential.Model.Trx;

namespace Essential.Parser
{
	/// <summary>
	/// Parses control files (.ctl) and transformation files (.mtrx) into a TransformationFile.
	/// </summary>
	public class TrxParser2 : ParserBase, IParser2
	{
		public IModel Parse(string fileName, string input, IErrorReporter errorReporter)
		{
			Start(fileName, input, errorReporter);
			var file = new TransformationFile { FileName = fileName };
			while (!AtEnd)
			{
				// The position before the item lets Recover force progress when the error sits on
				// a '}'.
				int start = Pos;
				try
				{
					if (Is("using"))
					{
						var first = Advance();
						var use = new TrxUsing { Name = ParseQName() };
						Expect(";");
						file.Usings.Add(Finish(use, first));
					}
					else if (Is("namespace"))
					{
						file.Namespaces.Add(ParseNamespace());
					}
					else
					{
						throw Error("'using' or 'namespace' expected");
					}
				}
				catch (ParseException)
				{
					Recover(start);
				}
			}
			return file;
		}

		private TrxNamespace ParseNamespace()
		{
			var first = Expect("namespace");
			var ns = new TrxNamespace { Name = ParseQName() };
			Expect("{");
			while (!Is("}") && !AtEnd)
			{
				int start = Pos;
				try
				{
					ns.Transformations.Add(ParseTransformation());
				}
				catch (ParseException)
				{
					Recover(start);
				}
			}
			Expect("}");
			return Finish(ns, first);
		}

		private Transformation ParseTransformation()
		{
			var first = Current;
			if (!Is("transformation")) throw Error("'transformation' expected");
			Advance();
			var transformation = new Transformation { Name = ExpectIdentifier().Text };
			Expect("(");
			if (!Is(")"))
			{
				do
				{
					var paramStart = Current;
					var param = new FormalParam { TypeName = ParseQName() };
					param.Name = ExpectIdentifier().Text;
					transformation.FormalParams.Add(Finish(param, paramStart));
				} while (Accept(","));
			}
			Expect(")");
			transformation.Body = ParseBlock();
			return Finish(transformation, first);
		}

		private Block ParseBlock()
		{
			var first = Expect("{");
			var block = new Block();
			while (!Is("}") && !AtEnd)
			{
				int start = Pos;
				try
				{
					block.Statements.Add(ParseStatement());
				}
				catch (ParseException)
				{
					Recover(start);
				}
			}
			Expect("}");
			return Finish(block, first);
		}

		private Statement ParseStatement()
		{
			var first = Current;
			if (Is("foreach"))
			{
				Advance();
				Expect("(");
				Expect("var");
				var loop = new ForeachStatement { Name = ExpectIdentifier().Text };
				Expect("in");
				loop.Collection = ParseExpression();
				Expect(")");
				loop.Body = ParseBlock();
				return Finish(loop, first);
			}
			if (Is("if"))
			{
				Advance();
				Expect("(");
				var branch = new IfStatement { Condition = ParseExpression() };
				Expect(")");
				branch.Then = ParseBlock();
				if (Accept("else"))
				{
					branch.Else = ParseBlock();
				}
				return Finish(branch, first);
			}
			if (Is("file") && PeekAt(1).Is("("))
			{
				Advance();
				Advance();
				var write = new FileStatement { Path = ParseExpression() };
				Expect(")");
				Expect("=");
				write.Content = ParseExpression();
				Expect(";");
				return Finish(write, first);
			}
			// Any other statement starts with a qualified name, and the next token picks its kind.
			// 'Type x = e;' or 'Type x;' declares, 'x = e;' assigns to an undotted name only, and
			// 'f(a);' calls; 'a.b = 1;' is a syntax error.
			var name = ParseQName();
			Statement statement;
			if (Current.Kind == TokenKind.Identifier)
			{
				var variable = new VariableStatement { TypeName = name, Name = Advance().Text };
				if (Accept("="))
				{
					variable.Initializer = ParseExpression();
				}
				statement = variable;
			}
			else if (Is("=") && name.IndexOf('.') < 0)
			{
				Advance();
				statement = new AssignStatement { Name = name, Value = ParseExpression() };
			}
			else if (Is("("))
			{
				statement = new CallStatement { Call = ParseCall(name, first) };
			}
			else
			{
				throw Error("statement expected");
			}
			Expect(";");
			return Finish(statement, first);
		}

		private Expression ParseExpression()
		{
			return ParseBinary(0);
		}

		/// <summary>
		/// Operator levels from loosest to tightest: 'a || b &amp;&amp; c' parses as a || (b
		/// &amp;&amp; c), and 'a + b == c' as (a + b) == c.
		/// </summary>
		private static readonly string[][] Levels =
		{
			new[] { "||" },
			new[] { "&&" },
			new[] { "==", "!=" },
			new[] { "+" }
		};

		private Expression ParseBinary(int level)
		{
			if (level == Levels.Length) return ParseUnary();
			var first = Current;
			var left = ParseBinary(level + 1);
			// Only symbol tokens are taken as operators. Each level is left-associative, so 'a + b
			// + c' is (a + b) + c.
			while (System.Array.IndexOf(Levels[level], Current.Kind == TokenKind.Symbol ? Current.Text : null) >= 0)
			{
				var op = Advance().Text;
				var right = ParseBinary(level + 1);
				// The node's span starts at the first token of the leftmost operand.
				left = Finish(new BinaryExpression { Operator = op, Left = left, Right = right }, first);
				// '==' and '!=' do not chain
				if (level == 2) break;
			}
			return left;
		}

		private Expression ParseUnary()
		{
			var first = Current;
			if (Accept("!"))
			{
				// '!' nests, so '!!a' gives two unary nodes, and it binds to the whole member
				// chain after it.
				return Finish(new UnaryExpression { Operator = "!", Operand = ParseUnary() }, first);
			}
			var expression = ParsePrimary();
			// Plain dotted names are read whole by ParseQName, so member nodes arise after calls
			// or parentheses, e.g. 'f(x).Name'.
			while (Is(".") && PeekAt(1).Kind == TokenKind.Identifier)
			{
				Advance();
				expression = Finish(new MemberExpression { Target = expression, Name = Advance().Text }, first);
			}
			return expression;
		}

		private Expression ParsePrimary()
		{
			var first = Current;
			switch (Current.Kind)
			{
				case TokenKind.String:
					return Finish(new LiteralExpression { Value = Advance().Text }, first);
				case TokenKind.Number:
					// Numbers become decimal values, read with the invariant culture so '1.5'
					// parses the same on every machine.
					return Finish(new LiteralExpression { Value = decimal.Parse(Advance().Text, CultureInfo.InvariantCulture) }, first);
				case TokenKind.Identifier:
					if (Is("true") || Is("false"))
					{
						return Finish(new LiteralExpression { Value = Advance().Text == "true" }, first);
					}
					if (Is("null"))
					{
						Advance();
						// null is a literal whose Value is left unset.
						return Finish(new LiteralExpression(), first);
					}
					var name = ParseQName();
					if (Is("("))
					{
						return ParseCall(name, first);
					}
					return Finish(new NameExpression { Name = name }, first);
			}
			if (Accept("("))
			{
				var inner = ParseExpression();
				Expect(")");
				// Parentheses add no node; the inner expression keeps its own span.
				return inner;
			}
			throw Error("expression expected");
		}

		private CallExpression ParseCall(string name, Token first)
		{
			var call = new CallExpression { Name = name };
			Expect("(");
			if (!Is(")"))
			{
				do
				{
					call.Arguments.Add(ParseExpression());
				} while (Accept(","));
			}
			Expect(")");
			return Finish(call, first);
		}
	}
}
