/*
 * Runs the sample project through the code generators and checks what they write and what they
 * report. Each test writes a fresh sample project, sometimes with one file swapped, then builds a
 * TrxInterpreter, a Meta2NetStructureGenerator or a Model2XmlGenerator over a ResourceLocator for
 * that project. It checks validity first, then reads the files left in the project's bin folder
 * and the lines captured by a RecordingOutput. An unknown transformation id, a transformation with
 * parameters, or a metamodel with errors is reported as invalid by the validity check.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Essential.Runtime;
using Essential.Runtime.Model2Xml;
using Essential.Runtime.StructureGenerator;
using Essential.Runtime.TransformationInterpreter;
using Microsoft.CSharp;
using Xunit;

namespace Essential.Tests
{
	public class GenerationTests
	{
		/// <summary>
		/// Builds an interpreter for one transformation with tracing on. The output folder, handed
		/// back through outDir, is bin beside the project file, which is where the tests read the
		/// generated files.
		/// </summary>
		private static TrxInterpreter Interpreter(string projectFile, string id, RecordingOutput output, out string outDir)
		{
			var dir = Path.GetDirectoryName(projectFile);
			outDir = Path.Combine(dir, "bin");
			var settings = new TrxInterpreterSettings { ProjectBasePath = dir, BaseOutputDir = outDir, TransformationId = id, Trace = true };
			return new TrxInterpreter(settings, output, SampleProject.Locator(projectFile));
		}

		[Fact]
		public void MainRendersTheElectricCarAndClonesStatic()
		{
			// Adds a second car, bob, which is not electric and has no wheels. Main takes its else
			// branch for bob, through WriteCar into other/, while zoe goes to electric/.
			var model = SampleProject.Model.Replace("Showroom main { Cars = [ zoe ]; }",
				"Car bob { Name = \"Bob\"; Color = \"blue\"; Doors = 3; Electric = false; Built = \"2020-01-01\"; Fuel = Diesel; Wheels = [ ]; Owner = ann; }\n  Showroom main { Cars = [ zoe, bob ]; }");
			var project = SampleProject.Write(replace: new Dictionary<string, string> { { "Garage.ess", model } });
			var output = new RecordingOutput();
			string outDir;
			var interpreter = Interpreter(project, "Gen.Main", output, out outDir);

			Assert.True(interpreter.IsValid);
			TemplateHelper.ClearCache();
			interpreter.Execute();

			// Zoe's two wheels are joined by the template's ", " separator. Bob's wheel list is
			// empty, so it renders nothing and leaves "wheels ." on the next line.
			Assert.Equal("Car Zoe is red, wheels 16in, 17in.", File.ReadAllText(Path.Combine(outDir, "electric", "Zoe.txt")));
			Assert.Equal("Car Bob is blue, wheels .", File.ReadAllText(Path.Combine(outDir, "other", "Bob.txt")));
			// Clone("static", "site") in Main copies the static folder that SampleProject.Write
			// creates.
			Assert.True(File.Exists(Path.Combine(outDir, "site", "style.css")));
			// With Trace on, each written file is logged under the Generation source with its full
			// path.
			Assert.Contains("Generation: Written: " + Path.Combine(outDir, "electric", "Zoe.txt"), output.Lines);
		}

		[Fact]
		public void RuntimeFaultIsLoggedWithItsPositionAndThrown()
		{
			// Swaps the template call in the electric branch for c.Speed, a property Car lacks.
			// Zoe is the only electric car, so the error names instance zoe.
			var control = SampleProject.Control.Replace("CarsText.car(c); }\n      else", "c.Speed; }\n      else");
			var project = SampleProject.Write(replace: new Dictionary<string, string> { { "Gen.ctl", control } });
			var output = new RecordingOutput();
			string outDir;
			var interpreter = Interpreter(project, "Gen.Main", output, out outDir);

			var fault = Assert.Throws<TrxRuntimeException>(() => interpreter.Execute());

			int column = 1 + control.Split('\n')[4].IndexOf("c.Speed");
			Assert.Contains("Gen.ctl(5," + column + "): error: Instance 'zoe' has no property 'Speed'", fault.Message);
			// The same message also ends one of the recorded output lines, so the error is logged
			// as well as thrown.
			Assert.Contains(output.Lines, l => l.EndsWith(fault.Message));
		}

		/// <summary>
		/// A starting transformation must exist and take no parameters; WriteCar takes two, so it
		/// is rejected.
		/// </summary>
		[Theory]
		[InlineData("Gen.Nothing", "Transformation Gen.Nothing not found.")]
		[InlineData("Gen.WriteCar", "Transformation Gen.WriteCar takes parameters")]
		public void OnlyAKnownTransformationWithoutParametersIsValid(string id, string reason)
		{
			var output = new RecordingOutput();
			string outDir;
			var interpreter = Interpreter(SampleProject.Write(), id, output, out outDir);

			Assert.False(interpreter.IsValid);
			interpreter.ReportErrors();
			// Exactly one line is reported, prefixed by its output source.
			Assert.StartsWith("Generation: " + reason, output.Lines.Single());
		}

		[Fact]
		public void StructuresCompile()
		{
			var project = SampleProject.Write();
			var outDir = Path.Combine(Path.GetDirectoryName(project), "bin");
			// Generates C# classes from Cars.meta into Cars.cs in the bin folder.
			var generator = new Meta2NetStructureGenerator("Cars.meta", outDir, new RecordingOutput(), SampleProject.Locator(project));

			Assert.True(generator.AreSettingsValid);
			generator.Execute();

			var code = File.ReadAllText(Path.Combine(outDir, "Cars.cs"));
			// Compiles the generated source in memory with CodeDOM. Warnings are allowed, but no
			// error may remain.
			var result = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateInMemory = true }, code);
			Assert.DoesNotContain(result.Errors.Cast<CompilerError>(), e => !e.IsWarning);
			var car = result.CompiledAssembly.GetType("Cars.Car");
			// Vehicle is abstract in the metamodel, so the generated base class must be abstract
			// too. Further down, List<Wheel> must become a generic List property and int must stay
			// int.
			Assert.True(car.BaseType.IsAbstract);
			Assert.Equal("Vehicle", car.BaseType.Name);
			Assert.Equal(typeof(List<>), car.GetProperty("Wheels").PropertyType.GetGenericTypeDefinition());
			Assert.Equal(typeof(int), car.GetProperty("Doors").PropertyType);
		}

		[Fact]
		public void ModelAsXml()
		{
			var project = SampleProject.Write();
			var outDir = Path.Combine(Path.GetDirectoryName(project), "bin");
			var generator = new Model2XmlGenerator("Garage.ess", outDir, new RecordingOutput(), SampleProject.Locator(project));

			Assert.True(generator.AreSettingsValid);
			generator.Execute();

			// Garage.ess holds one Car, so Single() fails if the XML has none or more than one.
			var zoe = XDocument.Load(Path.Combine(outDir, "Garage.xml")).Root.Element("Namespace").Elements("Car").Single();
			Assert.Equal("zoe", (string)zoe.Attribute("name"));
			// Composed wheels appear nested by name, while Owner, a plain reference, is written as
			// a ref attribute naming ann.
			Assert.Equal(new[] { "w1", "w2" }, zoe.Element("Wheels").Elements("Wheel").Select(w => (string)w.Attribute("name")));
			Assert.Equal("ann", (string)zoe.Element("Owner").Attribute("ref"));
			Assert.Equal("red", (string)zoe.Element("Color"));
		}

		[Fact]
		public void GeneratorsRefuseAFileWithErrors()
		{
			// A metamodel whose property type B does not exist. Garage.ess still uses types from
			// Cars, so both generators find errors.
			var project = SampleProject.Write(replace: new Dictionary<string, string> { { "Cars.meta", "namespace Cars { class A { B b; } }" } });
			var outDir = Path.Combine(Path.GetDirectoryName(project), "bin");
			var output = new RecordingOutput();
			var locator = SampleProject.Locator(project);

			var structures = new Meta2NetStructureGenerator("Cars.meta", outDir, output, locator);
			var xml = new Model2XmlGenerator("Garage.ess", outDir, output, locator);
			Assert.False(structures.AreSettingsValid);
			Assert.False(xml.AreSettingsValid);
			structures.ReportErrors();

			// Column 28, counted from 1, is where B starts in the one-line metamodel text.
			Assert.Contains(output.Lines, l => l.Contains("Cars.meta(1,28): error: Unknown type 'B' of property 'b'"));
			// Execute was never called, so the output folder was never created.
			Assert.False(Directory.Exists(outDir));
		}
	}
}
