/*
 * Recursive-descent parser for the metamodel and model language, built on ParserBase. Parse reads
 * top-level using and extends lines and namespaces. Each namespace holds classes, enums and
 * instances, and instance property values may nest lists and further instances. Every loop over
 * items remembers the position where the item began; on a ParseException it calls Recover with
 * that position and goes on with the loop. Each element is passed to Finish with its first token
 * before it is added.
 */
using Essential.Core;
using Essential.Model.EssentialLang;

namespace Essential.Parser
{
	/// <summary>
	/// Parses metamodels (.meta) and models (.ess) into an EssentialFile.
	/// </summary>
	public class EssentialParser2 : ParserBase, IParser2
	{
		public IModel Parse(string fileName, string input, IErrorReporter errorReporter)
		{
			Start(fileName, input, errorReporter);
			var file = new EssentialFile { FileName = fileName };
			while (!AtEnd)
			{
				int start = Pos;
				try
				{
					if (Is("using") || Is("extends"))
					{
						var first = Advance();
						// IsExtends records which keyword opened the line. Both kinds go into
						// Usings in file order.
						var use = new UsingDef { IsExtends = first.Text == "extends", Name = ParseQName() };
						Expect(";");
						file.Usings.Add(Finish(use, first));
					}
					else if (Is("namespace"))
					{
						file.Namespaces.Add(ParseNamespace());
					}
					else
					{
						// The exception is caught just below, so the loop continues after
						// Recover(start).
						throw Error("'using', 'extends' or 'namespace' expected");
					}
				}
				catch (ParseException)
				{
					Recover(start);
				}
			}
			return file;
		}

		private NamespaceDef ParseNamespace()
		{
			var first = Expect("namespace");
			var ns = new NamespaceDef { Name = ParseQName() };
			Expect("{");
			while (!Is("}") && !AtEnd)
			{
				int start = Pos;
				try
				{
					if (Is("class") || Is("abstract"))
					{
						ns.Types.Add(ParseClass());
					}
					else if (Is("enum"))
					{
						ns.Enums.Add(ParseEnum());
					}
					else
					{
						// Anything that does not start with class, abstract or enum is read as an
						// instance of the form "Type name { ... }".
						ns.Instances.Add(ParseInstance());
					}
				}
				catch (ParseException)
				{
					Recover(start);
				}
			}
			Expect("}");
			return Finish(ns, first);
		}

		private TypeDef ParseClass()
		{
			var first = Current;
			// abstract is optional and must come before class.
			var type = new TypeDef { Abstract = Accept("abstract") };
			Expect("class");
			type.Name = ExpectIdentifier().Text;
			if (Accept(":"))
			{
				type.BaseType = ParseQName();
			}
			Expect("{");
			while (!Is("}") && !AtEnd)
			{
				int start = Pos;
				try
				{
					type.Properties.Add(ParseProperty());
				}
				catch (ParseException)
				{
					Recover(start);
				}
			}
			Expect("}");
			return Finish(type, first);
		}

		private PropertyDef ParseProperty()
		{
			var first = Current;
			var property = new PropertyDef { Composition = Accept("composition") };
			property.PropertyCardinality.IsUnivalued = true;
			// List counts as the collection form only when '<' follows. "List<Order> Items;" gives
			// TypeName Order with IsUnivalued false.
			if (Is("List") && PeekAt(1).Is("<"))
			{
				Advance();
				Advance();
				property.PropertyType.TypeName = ParseQName();
				Expect(">");
				property.PropertyCardinality.IsUnivalued = false;
			}
			else
			{
				property.PropertyType.TypeName = ParseQName();
			}
			// FullTypeName starts as written; ModelInfoBuilder later qualifies local class and
			// enum names.
			property.PropertyType.FullTypeName = property.PropertyType.TypeName;
			// A '?' after the type makes the property optional: "int? Age;" gives IsCompulsory
			// false.
			property.PropertyCardinality.IsCompulsory = !Accept("?");
			property.Name = ExpectIdentifier().Text;
			Expect(";");
			return Finish(property, first);
		}

		private EnumDef ParseEnum()
		{
			var first = Expect("enum");
			var enumDef = new EnumDef { Name = ExpectIdentifier().Text };
			Expect("{");
			// An empty enum is allowed. A trailing comma fails, because ExpectIdentifier then
			// meets '}'.
			if (!Is("}"))
			{
				do
				{
					enumDef.Values.Add(ExpectIdentifier().Text);
				} while (Accept(","));
			}
			Expect("}");
			return Finish(enumDef, first);
		}

		private Instance ParseInstance()
		{
			var first = Current;
			var instance = new Instance { TypeName = ParseQName() };
			return ParseInstanceBody(instance, first);
		}

		/// <summary>
		/// Shared by top-level and nested instances. The caller has already read the type name and
		/// passes its token so the span starts there.
		/// </summary>
		private Instance ParseInstanceBody(Instance instance, Token first)
		{
			instance.Name = ExpectIdentifier().Text;
			Expect("{");
			while (!Is("}") && !AtEnd)
			{
				int start = Pos;
				try
				{
					var nameToken = ExpectIdentifier();
					var assignment = new PropertyAssignment { Name = nameToken.Text };
					Expect("=");
					assignment.Value = ParseValue();
					Expect(";");
					instance.Properties.Add(Finish(assignment, nameToken));
				}
				catch (ParseException)
				{
					Recover(start);
				}
			}
			Expect("}");
			return Finish(instance, first);
		}

		private Value ParseValue()
		{
			var first = Current;
			var value = new Value();
			if (Current.Kind == TokenKind.String)
			{
				value.Kind = ValueKind.String;
				value.Text = Advance().Text;
			}
			else if (Current.Kind == TokenKind.Number || (Is("-") && PeekAt(1).Kind == TokenKind.Number))
			{
				value.Kind = ValueKind.Number;
				// A negative number is two tokens joined; the two Advance calls run left to right,
				// so "-" and "5" give "-5".
				value.Text = Is("-") ? Advance().Text + Advance().Text : Advance().Text;
			}
			else if (Is("true") || Is("false"))
			{
				value.Kind = ValueKind.Bool;
				value.Text = Advance().Text;
			}
			else if (Accept("["))
			{
				value.Kind = ValueKind.List;
				// "[]" gives an empty list. Items recurse, so lists can nest.
				if (!Is("]"))
				{
					do
					{
						value.Items.Add(ParseValue());
					} while (Accept(","));
				}
				Expect("]");
			}
			else if (Current.Kind == TokenKind.Identifier)
			{
				var name = ParseQName();
				// A second identifier after the name means an inline instance such as "Address
				// home { ... }". Otherwise the name, qualified or not, is a reference.
				if (Current.Kind == TokenKind.Identifier)
				{
					value.Kind = ValueKind.Instance;
					value.Instance = ParseInstanceBody(new Instance { TypeName = name }, first);
				}
				else
				{
					value.Kind = ValueKind.Reference;
					value.Text = name;
				}
			}
			else
			{
				throw Error("value expected");
			}
			return Finish(value, first);
		}
	}
}
