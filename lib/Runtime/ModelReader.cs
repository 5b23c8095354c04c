using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Essential.Core;
using Essential.Model.EssentialLang;

namespace Essential.Runtime
{
	/// <summary>
	/// Reads the property values of model instances as plain values: strings, numbers (decimal),
	/// bools, enum values as their names, instances and lists.
	/// </summary>
	public class ModelReader
	{
		private readonly IResourceLocator _locator;

		public ModelReader(IResourceLocator locator)
		{
			_locator = locator;
		}

		/// <summary>
		/// The namespaces a name written in the element's file can be found in.
		/// </summary>
		public IList<string> Namespaces(Essential.Model.ModelElement element)
		{
			var names = new List<string> { element.ElementInfo.Namespace };
			var file = _locator.LocateModel(element.FileName) as EssentialFile;
			if (file != null) names.AddRange(file.Usings.Select(u => u.Name));
			return names;
		}

		/// <summary>
		/// False when the instance's class has no such property; an optional property left out
		/// reads as null.
		/// </summary>
		public bool TryRead(Instance instance, string property, out object value)
		{
			value = null;
			var assignment = instance.Properties.FirstOrDefault(p => p.Name == property);
			if (assignment != null)
			{
				value = Convert(assignment.Value, instance);
				return true;
			}
			var typeNames = _locator.GetQualifiedNamesFor<TypeDef>(instance.TypeName, Namespaces(instance));
			var type = typeNames.Count == 0 ? null : _locator.GetCompositeType(typeNames[0], true);
			return type != null && type.TypeDefinitions.Any(p => p.Name == property);
		}

		private object Convert(Value value, Instance owner)
		{
			switch (value.Kind)
			{
				case ValueKind.String:
					return value.Text;
				case ValueKind.Number:
					return decimal.Parse(value.Text, CultureInfo.InvariantCulture);
				case ValueKind.Bool:
					return value.Text == "true";
				case ValueKind.Instance:
					return value.Instance;
				case ValueKind.List:
					return value.Items.Select(v => Convert(v, owner)).ToList();
				default:
					var target = _locator.LocateModelElementByName<Instance>(value.Text, Namespaces(owner)).FirstOrDefault();
					return (object)target ?? value.Text;
			}
		}
	}
}
