/*
 * Runs EssentialParser2 directly on text: a metamodel, a model, and a file with syntax errors that
 * parsing must go past. Parse parses the text and then runs ModelInfoBuilder.BuildModel on the
 * result, and the cases read ElementInfo qualified names from that built file. ListReporter keeps
 * every reported error so the cases can check counts, messages and spans. Parse and ListReporter
 * are internal, so EditingJobTests reuses them.
 */
using System.Linq;
using Essential.Core;
using Essential.Core.Naming;
using Essential.Model.EssentialLang;
using Essential.Parser;
using Xunit;

namespace Essential.Tests
{
	public class EssentialParserTests
	{
		/// <summary>
		/// Errors keeps every reported error in the order reported, so Errors[0] is the first one
		/// found.
		/// </summary>
		internal class ListReporter : PegErrorReporter
		{
			public readonly System.Collections.Generic.List<ErrorInformation> Errors = new System.Collections.Generic.List<ErrorInformation>();

			protected override void OnError(ErrorInformation errorInformation)
			{
				Errors.Add(errorInformation);
			}
		}

		internal static EssentialFile Parse(string text, ListReporter reporter = null)
		{
			// The file name is always "x.meta", whatever the text. When no reporter is given,
			// errors go to a fresh ListReporter that the caller cannot read.
			var file = (EssentialFile)new EssentialParser2().Parse("x.meta", text, reporter ?? new ListReporter());
			ModelInfoBuilder.BuildModel(file);
			return file;
		}

		[Fact]
		public void MetamodelParsesToItsTypes()
		{
			var reporter = new ListReporter();
			var ns = Parse(SampleProject.Meta, reporter).Namespaces.Single();

			Assert.Empty(reporter.Errors);
			Assert.Equal("Cars", ns.Name);
			var vehicle = ns.Types.Single(t => t.Name == "Vehicle");
			var car = ns.Types.Single(t => t.Name == "Car");
			Assert.True(vehicle.Abstract);
			Assert.Equal("Vehicle", car.BaseType);
			Assert.Equal("Cars.Car", car.ElementInfo.FullQualifiedName);
			var nickname = car.Properties.Single(p => p.Name == "Nickname");
			Assert.False(nickname.Cardinality.IsCompulsory);
			var wheels = car.Properties.Single(p => p.Name == "Wheels");
			Assert.False(wheels.Cardinality.IsUnivalued);
			Assert.True(wheels.Composition);
			Assert.Equal("Cars.Wheel", wheels.Type.FullTypeName);
			Assert.Equal("string", car.Properties.Single(p => p.Name == "Color").Type.FullTypeName);
			Assert.Equal(new[] { "Petrol", "Diesel", "None" }, ns.Enums.Single().Values);
			// "class Wheel { int Size; }" stands on line 5, column 3 up to its '}'
			var wheel = ns.Types.Single(t => t.Name == "Wheel");
			// Spans count from 1. The class text is 25 characters long and starts at column 3, so
			// its End column of 28 lies just past the '}'.
			Assert.Equal(5, wheel.Span.Start.Line);
			Assert.Equal(3, wheel.Span.Start.Column);
			Assert.Equal(28, wheel.Span.End.Column);
			Assert.Equal("class Wheel { int Size; }".Length, wheel.Span.Length);
		}

		[Fact]
		public void ModelParsesToItsInstances()
		{
			var reporter = new ListReporter();
			var file = Parse(SampleProject.Model, reporter);

			Assert.Empty(reporter.Errors);
			Assert.Equal("Cars", file.Usings.Single().Name);
			var zoe = file.Namespaces.Single().Instances.Single(i => i.Name == "zoe");
			Assert.Equal("Car", zoe.TypeName);
			Assert.Equal("Garage.zoe", zoe.ElementInfo.FullQualifiedName);
			// The wheels are written inside zoe, yet each one's qualified name is under the
			// namespace, as in Garage.w2.
			var wheels = zoe.Properties.Single(p => p.Name == "Wheels").Value;
			Assert.Equal(ValueKind.List, wheels.Kind);
			Assert.Equal(new[] { "w1", "w2" }, wheels.Items.Select(v => v.Instance.Name));
			Assert.Equal("Garage.w2", wheels.Items[1].Instance.ElementInfo.FullQualifiedName);
			var owner = zoe.Properties.Single(p => p.Name == "Owner").Value;
			// Owner is a reference, so its Text holds only the referenced name "ann".
			Assert.Equal(ValueKind.Reference, owner.Kind);
			Assert.Equal("ann", owner.Text);
			Assert.Equal(ValueKind.Number, zoe.Properties.Single(p => p.Name == "Doors").Value.Kind);
		}

		[Fact]
		public void TwoSyntaxErrorsAreBothReportedWithTheirPositions()
		{
			var reporter = new ListReporter();
			var file = Parse("namespace A {\n  class B { string X }\n  class C { int ; }\n  class D { }\n}\n", reporter);

			Assert.Equal(2, reporter.Errors.Count);
			var first = reporter.Errors[0].Location.Span;
			Assert.Equal(2, first.Start.Line);
			// In "  class B { string X }" the '}' stands at column 22, and the one-character error
			// span marks it.
			Assert.Equal(22, first.Start.Column);
			Assert.Equal(1, first.Length);
			Assert.Contains("';' expected", reporter.Errors[0].Message);
			Assert.Equal(3, reporter.Errors[1].Location.Span.Start.Line);
			Assert.Contains("identifier expected", reporter.Errors[1].Message);
			// parsing went on after both
			Assert.Contains(file.Namespaces.Single().Types, t => t.Name == "D");
		}
	}
}
