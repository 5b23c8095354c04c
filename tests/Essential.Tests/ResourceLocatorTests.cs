/*
 * Queries a ResourceLocator built on the sample project for namespaces, types, qualified names,
 * composite types and elements by name. It then checks how the locator treats a file changed on
 * disk after it was made, a parsed model handed in for a path, and a file that fails to parse.
 */
using System.IO;
using System.Linq;
using Essential.Core;
using Essential.Model.EssentialLang;
using Essential.Model.Trx;
using Essential.Model.StringTemplate;
using Essential.Parser;
using Xunit;

namespace Essential.Tests
{
	public class ResourceLocatorTests
	{
		[Fact]
		public void LocatorAnswersFromTheProjectFiles()
		{
			var locator = SampleProject.Locator(SampleProject.Write());

			Assert.Equal(new[] { "Cars", "Garage", "CarsText", "Gen" }, locator.GetAllNamespacesInProject());
			Assert.Equal(5, locator.LocateModelElementByType<TypeDef>(new[] { "Cars" }).Count);
			Assert.Empty(locator.LocateModelElementByType<TypeDef>(new[] { "Garage" }));
			Assert.Equal(new[] { "Cars.Car" }, locator.GetQualifiedNamesFor<TypeDef>("Car", new[] { "Cars" }));
			Assert.Equal(new[] { "Cars.Car" }, locator.LocateUniqueFullQualifiedNamesForTypes("Car", new[] { "Cars", "Garage" }));
			var car = locator.GetCompositeType("Cars.Car", true);
			Assert.Equal("Name", car.TypeDefinitions[0].Name);
			Assert.Equal("Cars.Person", car.TypeDefinitions.Single(p => p.Name == "Owner").Type.FullTypeName);
			// Car's composite holds the inherited Name first, then its eight own properties, nine
			// in all.
			Assert.Equal(9, car.TypeDefinitions.Count);
			Assert.IsType<Instance>(locator.LocateModelElement("Garage.zoe").Single());
			Assert.IsType<Transformation>(locator.LocateModelElement("Gen.Main").Single());
			Assert.IsType<STTemplate>(locator.LocateModelElement("CarsText.car").Single());
			Assert.Single(locator.LocateModelElementByName<TransformationDef>("WriteCar", new[] { "Gen" }));
		}

		[Fact]
		public void TwoTypesOfOneNameGiveTwoQualifiedNames()
		{
			var path = SampleProject.Write();
			var locator = SampleProject.Locator(path);
			// The locator was created before Cars.meta gained a second Car in namespace Trucks,
			// yet it still finds that type.
			File.WriteAllText(Path.Combine(Path.GetDirectoryName(path), "Cars.meta"), SampleProject.Meta + "namespace Trucks { class Car { } }");

			Assert.Equal(new[] { "Cars.Car", "Trucks.Car" }, locator.LocateUniqueFullQualifiedNamesForTypes("Car", new[] { "Cars", "Trucks" }));
		}

		[Fact]
		public void HandedInModelWinsOverTheFileOnDisk()
		{
			var path = SampleProject.Write();
			var locator = SampleProject.Locator(path);
			var meta = Path.Combine(Path.GetDirectoryName(path), "Cars.meta");
			var edited = EssentialParserTests.Parse("namespace Cars { class Bike { } }");

			// A parsed model handed in for a path is used instead of the file on disk. Handing in
			// null for the same path afterwards still leaves the edited model in use, as the
			// asserts show.
			locator.AddParsedFileModel(meta, edited, false);
			locator.AddParsedFileModel(meta, null, false);

			Assert.Equal("Bike", locator.LocateModelElementByType<TypeDef>(new[] { "Cars" }).Single().Name);
			Assert.Same(edited, locator.LocateModel("Cars.meta"));
		}

		[Fact]
		public void LocateModelWithReporterGivesNullAndTellsTheFile()
		{
			var path = SampleProject.Write(replace: new System.Collections.Generic.Dictionary<string, string> { { "Cars.meta", "namespace Cars { class }" } });
			var locator = SampleProject.Locator(path);
			var reporter = new CountingFileReporter();

			// A file that fails to parse gives null, and the reporter counts the one error and
			// holds the file's path.
			Assert.Null(locator.LocateModel("Cars.meta", reporter));
			Assert.Equal(1, reporter.ErrorCount);
			Assert.EndsWith("Cars.meta", reporter.CurrentFileName);
		}

		private class CountingFileReporter : PegErrorReporter, IFileErrorReporter
		{
			/// <summary>
			/// Adds only the file name property that IFileErrorReporter asks for; counting comes
			/// from PegErrorReporter.
			/// </summary>
			public string CurrentFileName { get; set; }
		}
	}
}
