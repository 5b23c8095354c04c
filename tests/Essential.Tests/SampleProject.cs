/*
 * Writes the sample Cars project to disk for tests and opens a ResourceLocator over it. Meta,
 * Model, Templates and Control hold the four source texts. Tests reuse these both whole and
 * through String.Replace edits, so the edits depend on their exact spacing and line breaks.
 * Changing these strings can break tests that search for text inside them.
 */
using System.Collections.Generic;
using System.IO;
using Essential.Model;
using Essential.Model.Project;
using Essential.Runtime;
using File = Essential.Model.Project.File;

namespace Essential.Tests
{
	/// <summary>
	/// The small project of LANGUAGES.md, written to a temp folder.
	/// </summary>
	internal static class SampleProject
	{
		public const string Meta = @"namespace Cars {
  abstract class Vehicle { string Name; }
  class Car : Vehicle { string Color; int Doors; bool Electric; date Built; Fuel Fuel;
                        string? Nickname; composition List<Wheel> Wheels; Person Owner; }
  class Wheel { int Size; }   class Person { string Name; }
  class Showroom { List<Car> Cars; }
  enum Fuel { Petrol, Diesel, None } }
";

		/// <summary>
		/// Zoe is electric, has two wheels and is owned by ann; the showroom main lists only zoe.
		/// </summary>
		public const string Model = @"using Cars;
namespace Garage {
  Person ann { Name = ""Ann""; }
  Car zoe { Name = ""Zoe""; Color = ""red""; Doors = 5; Electric = true; Built = ""2021-03-01"";
            Fuel = None; Wheels = [ Wheel w1 { Size = 16; }, Wheel w2 { Size = 17; } ]; Owner = ann; }
  Showroom main { Cars = [ zoe ]; } }
";

		public const string Templates = @"group CarsText;
car(c) ::= <<Car <c.Name> is <c.Color>, wheels <c.Wheels:wheel(); separator="", "">.>>
wheel(w) ::= ""<w.Size>in""
";

		/// <summary>
		/// Main writes electric cars to electric/ directly, sends the others through WriteCar to
		/// other/, and then clones static into site.
		/// </summary>
		public const string Control = @"using Garage;  using CarsText;
namespace Gen {
  transformation Main() {
    foreach (var c in main.Cars) {
      if (c.Electric) { file(""electric/"" + c.Name + "".txt"") = CarsText.car(c); }
      else { WriteCar(c, ""other/""); } }
    Clone(""static"", ""site""); }
  transformation WriteCar(Car c, string dir) { file(dir + c.Name + "".txt"") = CarsText.car(c); } }
";

		/// <summary>
		/// Writes the four files, a static/ folder and Sample.essprj; gives the project file's path.
		/// </summary>
		public static string Write(string dir = null, IDictionary<string, string> replace = null)
		{
			dir = dir ?? TestFiles.NewFolder();
			var files = new Dictionary<string, string>
			{
				{ "Cars.meta", Meta }, { "Garage.ess", Model }, { "CarsText.stg", Templates }, { "Gen.ctl", Control }
			};
			if (replace != null)
			{
				// A replacement can swap one of the four sources or add another file, which is
				// then listed in the project as well.
				foreach (var pair in replace) files[pair.Key] = pair.Value;
			}
			var project = new EssentialProject { Name = "Sample", Author = "ann", Content = new Content(), Property = new List<Property>() };
			foreach (var pair in files)
			{
				System.IO.File.WriteAllText(Path.Combine(dir, pair.Key), pair.Value);
				project.Content.File.Add(new File { Path = pair.Key });
			}
			project.SaveProperty(EWellKnownProperties.EssentialVersion, "0.01");
			project.SaveProperty(EWellKnownProperties.OutputDirectory, ".\\bin");
			// The static folder with style.css is what Clone("static", "site") in Main copies.
			Directory.CreateDirectory(Path.Combine(dir, "static"));
			System.IO.File.WriteAllText(Path.Combine(dir, "static", "style.css"), "body {}");
			var path = Path.Combine(dir, "Sample.essprj");
			XmlSerializationHelper.Save(path, project);
			return path;
		}

		public static ResourceLocator Locator(string projectFile)
		{
			// Each call loads and indexes the project file anew and returns a locator over it.
			return new ResourceLocator { Project = EssentialLoader.LoadAndIndex(projectFile) };
		}
	}
}
