/*
 * Checks the template-group parser and the control-file parser on sample and inline texts. It
 * asserts on the model trees they return and on the errors gathered by a ListReporter. Every text
 * goes through one of two helpers that parse it and then run ModelInfoBuilder.BuildModel, so
 * qualified names and namespaces exist before any assertion reads them. The error tests check a
 * message fragment and the line and column where each error starts, both counted from one.
 */
using System.Linq;
using Essential.Core.Naming;
using Essential.Model.StringTemplate;
using Essential.Model.Trx;
using Essential.Parser;
using Xunit;
using ListReporter = Essential.Tests.EssentialParserTests.ListReporter;

namespace Essential.Tests
{
	public class TemplateAndControlParserTests
	{
		/// <summary>
		/// The cast expects the parser to return an STGroup; BuildModel has to run before
		/// ElementInfo is read.
		/// </summary>
		private static STGroup ParseGroup(string text, ListReporter reporter)
		{
			var group = (STGroup)new StringTemplateParser2().Parse("CarsText.stg", text, reporter);
			ModelInfoBuilder.BuildModel(group);
			return group;
		}

		/// <summary>
		/// Same two steps as ParseGroup, but for control-file text, with the result cast to
		/// TransformationFile.
		/// </summary>
		private static TransformationFile ParseTrx(string text, ListReporter reporter)
		{
			var file = (TransformationFile)new TrxParser2().Parse("Gen.ctl", text, reporter);
			ModelInfoBuilder.BuildModel(file);
			return file;
		}

		[Fact]
		public void TemplateGroupParsesToItsTemplatesAndCalls()
		{
			var reporter = new ListReporter();
			var group = ParseGroup(SampleProject.Templates, reporter);

			Assert.Empty(reporter.Errors);
			Assert.Equal("CarsText", group.Name);
			Assert.Equal(new[] { "car", "wheel" }, group.Templates.Select(t => t.Name));
			var car = group.Templates[0];
			Assert.Equal(new[] { "c" }, car.Parameters);
			Assert.Equal("CarsText.car", car.ElementInfo.FullQualifiedName);
			var call = car.Calls.Single();
			Assert.Equal("wheel", call.Name);
			// Positions count from one: the call sits on the second line, and its column is the
			// zero-based offset of "wheel(" in that line plus one.
			Assert.Equal(2, call.Span.Start.Line);
			Assert.Equal(1 + SampleProject.Templates.Split('\n')[1].IndexOf("wheel("), call.Span.Start.Column);
		}

		[Fact]
		public void ControlFileParsesToItsTransformationsAndStatements()
		{
			var reporter = new ListReporter();
			var file = ParseTrx(SampleProject.Control, reporter);

			Assert.Empty(reporter.Errors);
			// Usings are expected in the order they appear in the source.
			Assert.Equal(new[] { "Garage", "CarsText" }, file.Usings.Select(u => u.Name));
			var ns = file.Namespaces.Single();
			var main = (Transformation)ns.Transformations[0];
			Assert.Equal("Gen.Main", main.ElementInfo.FullQualifiedName);
			Assert.Equal("Gen", main.ElementInfo.Namespace);
			var loop = (ForeachStatement)main.Body.Statements[0];
			Assert.Equal("c", loop.Name);
			// A dotted collection is expected as one NameExpression holding "main.Cars", not as a
			// member access.
			Assert.Equal("main.Cars", ((NameExpression)loop.Collection).Name);
			var branch = (IfStatement)loop.Body.Statements[0];
			var write = (FileStatement)branch.Then.Statements[0];
			// The path must be a chain of '+' whose left side is itself a '+', so concatenation
			// groups to the left.
			var path = (BinaryExpression)write.Path;
			Assert.Equal("+", path.Operator);
			Assert.IsType<BinaryExpression>(path.Left);
			Assert.Equal("CarsText.car", ((CallExpression)write.Content).Name);
			var call = ((CallStatement)branch.Else.Statements[0]).Call;
			Assert.Equal("WriteCar", call.Name);
			Assert.Equal(2, call.Arguments.Count);
			Assert.Equal("Clone", ((CallStatement)main.Body.Statements[1]).Call.Name);
			var writeCar = ns.Transformations[1];
			Assert.Equal(new[] { "Car c", "string dir" }, writeCar.FormalParams.Select(p => p.TypeName + " " + p.Name));
		}

		[Fact]
		public void StatementsAndPrecedence()
		{
			var reporter = new ListReporter();
			// One body holds a local declaration, an assignment and an if whose condition
			// exercises operator precedence.
			var body = ((Transformation)ParseTrx("namespace N { transformation T() { string s = \"a\"; s = s + \"b\"; if (!x.On && y == 1 || z) { } } }", reporter)
				.Namespaces[0].Transformations[0]).Body.Statements;

			Assert.Empty(reporter.Errors);
			var local = (VariableStatement)body[0];
			Assert.Equal("string", local.TypeName);
			Assert.Equal("s", local.Name);
			Assert.Equal("s", ((AssignStatement)body[1]).Name);
			// "!x.On && y == 1 || z" must group as ((!x.On) && (y == 1)) || z: '||' binds loosest,
			// then '&&', while '==' and '!' bind tighter.
			var or = (BinaryExpression)((IfStatement)body[2]).Condition;
			Assert.Equal("||", or.Operator);
			var and = (BinaryExpression)or.Left;
			Assert.Equal("&&", and.Operator);
			Assert.IsType<UnaryExpression>(and.Left);
			Assert.Equal("==", ((BinaryExpression)and.Right).Operator);
		}

		[Fact]
		public void NewFileTextsParseClean()
		{
			var reporter = new ListReporter();
			// New-file texts, including a comment-only file and a namespace whose only content is
			// a block comment, must parse without errors; one reporter collects errors from all
			// three.
			ParseGroup("//a.stg\r\n//Template group created by ann on now using Essential\r\n\r\ngroup a;\r\n\r\ntemplate1(param1, param2) ::= <<\r\n\r\n>>\r\n", reporter);
			ParseTrx("//a.ctl\r\n//Control file created by ann on now using Essential\r\n\r\n", reporter);
			ParseTrx("//a.mtrx\r\n//using InputModel;\r\n\r\nnamespace a\r\n{\r\n    /* Sample\r\n    m2m_transformation T D(S m)\r\n    {\r\n    }\r\n    */\r\n}\r\n", reporter);

			Assert.Empty(reporter.Errors);
		}

		/// <summary>
		/// Each case expects exactly one error: the missing '::=' at column 5 where "&lt;&lt;"
		/// stands, an unterminated body at its "&lt;&lt;" in column 9, and a duplicate at the start
		/// of the third line even though its parameters differ.
		/// </summary>
		[Theory]
		[InlineData("a() <<x>>", "'::=' expected", 1, 5)]
		[InlineData("a() ::= <<x", "Unterminated template body", 1, 9)]
		[InlineData("a() ::= \"x\"\nb() ::= \"y\"\na(p) ::= \"z\"", "Duplicate template 'a'", 3, 1)]
		public void TemplateGroupErrors(string text, string message, int line, int column)
		{
			var reporter = new ListReporter();
			ParseGroup(text, reporter);

			var error = reporter.Errors.Single();
			Assert.Contains(message, error.Message);
			Assert.Equal(line, error.Location.Span.Start.Line);
			Assert.Equal(column, error.Location.Span.Start.Column);
		}

		[Fact]
		public void ControlFileErrorsAreReportedAndParsingGoesOn()
		{
			var reporter = new ListReporter();
			var file = ParseTrx("namespace N {\n transformation A() { file(\"x\") \"y\"; }\n transformation B() { foreach (c in l) { } }\n transformation C() { }\n}", reporter);

			Assert.Equal(2, reporter.Errors.Count);
			Assert.Contains("'=' expected", reporter.Errors[0].Message);
			Assert.Equal(2, reporter.Errors[0].Location.Span.Start.Line);
			Assert.Contains("'var' expected", reporter.Errors[1].Message);
			Assert.Equal(3, reporter.Errors[1].Location.Span.Start.Line);
			Assert.Equal(new[] { "A", "B", "C" }, file.Namespaces[0].Transformations.Select(t => t.Name));
		}
	}
}
