/*
 * Turns the checked input model into one XML document: a Model root, a Namespace element per
 * namespace, and per instance an element named after the last part of its type, whose children
 * hold its property values. The document is saved in the output folder under the input's base name
 * with the extension .xml.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Essential.Core;
using Essential.Core.Services;
using Essential.Model.EssentialLang;

namespace Essential.Runtime.Model2Xml
{
	/// <summary>
	/// Writes a model as XML: Model, a Namespace per namespace, an element per instance named
	/// after its type, an element per property.
	/// </summary>
	public class Model2XmlGenerator : GeneratorBase
	{
		private ModelReader _reader;

		public Model2XmlGenerator(string inputFile, string outputDir, IOutputService output, IResourceLocator locator)
			: base(inputFile, outputDir, output, locator)
		{
		}

		/// <summary>
		/// Reading Model runs the base validation and may give null, so this relies on
		/// AreSettingsValid being true; saving replaces an earlier file of the same name.
		/// </summary>
		public override void Execute()
		{
			_reader = new ModelReader(Locator);
			var root = new XElement("Model");
			foreach (var ns in Model.Namespaces)
			{
				root.Add(new XElement("Namespace", new XAttribute("name", ns.Name), ns.Instances.Select(ToXml)));
			}
			Directory.CreateDirectory(OutputDir);
			var path = Path.Combine(OutputDir, Path.GetFileNameWithoutExtension(InputFile) + ".xml");
			new XDocument(root).Save(path);
			Output.WriteLine(EOutputMessageSource.Generation, "Generated: {0}", path);
		}

		private XElement ToXml(Instance instance)
		{
			// Only the last dotted segment names the element, so an instance of Sales.Order
			// becomes an Order element.
			return new XElement(instance.TypeName.Split('.').Last(), new XAttribute("name", instance.Name),
				instance.Properties.Select(p => Property(p.Name, p.Value, instance)));
		}

		private XElement Property(string name, Value value, Instance owner)
		{
			var element = new XElement(name);
			switch (value.Kind)
			{
				case ValueKind.Instance:
					element.Add(ToXml(value.Instance));
					break;
				case ValueKind.List:
					foreach (var item in value.Items)
					{
						// Instances in a list keep their own element; any other item is wrapped in
						// an Item element, recursing for nested lists.
						element.Add(item.Kind == ValueKind.Instance ? ToXml(item.Instance) : Property("Item", item, owner));
					}
					break;
				case ValueKind.Reference:
					// A reference that finds at least one instance visible from the owner's
					// namespace and usings becomes a ref attribute; otherwise its text is kept as
					// plain content.
					if (Locator.LocateModelElementByName<Instance>(value.Text, _reader.Namespaces(owner)).Count > 0)
						element.Add(new XAttribute("ref", value.Text));
					else
						element.Add(value.Text);
					break;
				default:
					element.Add(value.Text);
					break;
			}
			return element;
		}
	}
}
