/*
 * Checks the errors the model checker reports for metamodel, model and control files. Each case
 * writes the sample project with one file replaced and asks the ResourceLocator to locate that
 * file with a ListReporter. It then compares the reported messages, usually expecting exactly one.
 * The rest of each file stays valid, so the only error comes from the case's own text.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ListReporter = Essential.Tests.EssentialParserTests.ListReporter;

namespace Essential.Tests
{
	public class ModelCheckerTests
	{
		/// <summary>
		/// Validates one file of the sample project, some files replaced, as "Validate project" does.
		/// </summary>
		private static List<string> Errors(string file, string text, string meta = null)
		{
			// The replaced file is also the one located, so its errors are the ones gathered. The
			// meta argument lets a case swap Cars.meta at the same time.
			var replace = new Dictionary<string, string> { { file, text } };
			if (meta != null) replace["Cars.meta"] = meta;
			var locator = SampleProject.Locator(SampleProject.Write(replace: replace));
			var reporter = new ListReporter();
			locator.LocateModel(file, reporter);
			return reporter.Errors.Select(e => e.Message).ToList();
		}

		/// <summary>
		/// Wraps a body in the Garage namespace with ann already defined, so cases can use ann as
		/// an owner.
		/// </summary>
		private static string Garage(string body)
		{
			return "using Cars;\nnamespace Garage {\n  Person ann { Name = \"Ann\"; }\n" + body + "\n}";
		}

		/// <summary>
		/// Every Car property except the optional Nickname, one assignment per entry, so a test can
		/// drop one by its name.
		/// </summary>
		private static readonly string[] ZoeValues = { "Name = \"Zoe\";", "Color = \"red\";", "Doors = 5;", "Electric = true;", "Built = \"2021-03-01\";", "Fuel = None;", "Wheels = [ Wheel w1 { Size = 16; } ];", "Owner = ann;" };

		private static readonly string Zoe = string.Join(" ", ZoeValues);

		[Fact]
		public void SampleProjectChecksClean()
		{
			var locator = SampleProject.Locator(SampleProject.Write());
			var reporter = new ListReporter();
			foreach (var file in new[] { "Cars.meta", "Garage.ess", "CarsText.stg", "Gen.ctl" })
			{
				Assert.NotNull(locator.LocateModel(file, reporter));
			}
			Assert.Empty(reporter.Errors);
		}

		[Theory]
		[InlineData("class A { Engine E; }", "Unknown type 'Engine' of property 'E'")]
		[InlineData("class A : Engine { }", "Unknown base class 'Engine' of 'A'")]
		[InlineData("enum E { X } class A : E { }", "Base 'E' of 'A' is not a class")]
		[InlineData("class A { } enum A { X }", "Duplicate type 'A' in namespace 'M'")]
		[InlineData("class A { string N; } class B : A { int N; }", "Duplicate property 'N' in class 'B'")]
		public void MetamodelRules(string body, string message)
		{
			// The sample metamodel is kept and a namespace M is appended after it. Cars therefore
			// still checks clean, and the single error comes from M. The last case shows that a
			// property inherited from A already counts as declared in B.
			Assert.Equal(new[] { message }, Errors("Cars.meta", SampleProject.Meta + "namespace M { " + body + " }"));
		}

		[Theory]
		[InlineData("Truck t { }", "Unknown type 'Truck' of instance 't'")]
		[InlineData("Vehicle v { Name = \"v\"; }", "Class 'Vehicle' of instance 'v' is abstract")]
		[InlineData("Person p { Name = \"p\"; Age = 3; }", "Unknown property 'Age' of class 'Person'")]
		[InlineData("Person p { }", "Missing compulsory property 'Name' in instance 'p'")]
		[InlineData("Person p { Name = \"p\"; } Person p { Name = \"q\"; }", "Duplicate instance 'p' in namespace 'Garage'")]
		[InlineData("Showroom s { Cars = [ nobody ]; }", "Unresolved reference 'nobody'")]
		public void ModelRules(string body, string message)
		{
			Assert.Equal(new[] { message }, Errors("Garage.ess", Garage(body)));
		}

		[Fact]
		public void AnOptionalPropertyMayBeLeftOut()
		{
			// Zoe leaves out Nickname, declared as string? in the metamodel, and still checks with
			// no error.
			Assert.Empty(Errors("Garage.ess", Garage("Car zoe { " + Zoe + " }")));
		}

		[Theory]
		[InlineData("Name", "5")]
		[InlineData("Electric", "\"yes\"")]
		[InlineData("Doors", "2.5")]
		[InlineData("Built", "\"01/03/2021\"")]
		[InlineData("Fuel", "Steam")]
		[InlineData("Owner", "zoe")]
		[InlineData("Wheels", "Wheel w9 { Size = 1; }")]
		[InlineData("Owner", "[ ann ]")]
		public void ValuesMustFitTheirProperty(string property, string value)
		{
			// Drops the property's existing assignment, matched by its name plus a space so that a
			// longer name with the same start is kept. The ill-fitting value is then appended; for
			// example, Owner = zoe gives a Car where a Person is declared.
			var car = string.Join(" ", ZoeValues.Where(a => !a.StartsWith(property + " ")));
			var errors = Errors("Garage.ess", Garage("Car zoe { " + car + " " + property + " = " + value + "; }"));
			// Exactly one error is reported, and it names the property.
			Assert.Contains("Value does not fit property '" + property + "'", Assert.Single(errors));
		}

		[Theory]
		[InlineData("using Nowhere;", "Main() { }", "Unknown namespace 'Nowhere'")]
		[InlineData("", "Main() { Missing(); }", "Unknown transformation or template 'Missing'")]
		[InlineData("", "Main() { Other(1); } transformation Other() { }", "'Other' takes 0 arguments, not 1")]
		[InlineData("using CarsText;", "Main() { file(\"a\") = CarsText.truck(1); }", "Unknown template 'CarsText.truck'")]
		[InlineData("using CarsText;", "Main() { file(\"a\") = CarsText.car(); }", "'CarsText.car' takes 1 arguments, not 0")]
		[InlineData("using Garage;", "Main() { foreach (var c in main.Cars) { } file(\"a\") = c.Name; }", "Undeclared identifier 'c'")]
		public void ControlFileRules(string usings, string transformations, string message)
		{
			// Each case becomes a control file whose namespace Gen holds Main. In the last case, c
			// is used after the foreach that declares it has closed.
			Assert.Equal(new[] { message }, Errors("Gen.ctl", usings + " namespace Gen { transformation " + transformations + " }"));
		}
	}
}
