/*
 * Walks a freshly parsed model and stamps each element with its file name and a new ElementInfo
 * holding its namespace and full qualified name. A full name joins the namespace, or the parent
 * element's full name, to the element's own name with a dot, so each parent is named before its
 * children. For metamodel properties it also rewrites FullTypeName to a namespace-qualified name
 * when the type is a class or enum of the same namespace.
 */
using System;
using System.Linq;
using Essential.Model;
using Essential.Model.EssentialLang;
using Essential.Model.StringTemplate;
using Essential.Model.Trx;

namespace Essential.Core.Naming
{
	/// <summary>
	/// Fills each element's namespace, full name and file name after a parse.
	/// </summary>
	public static class ModelInfoBuilder
	{
		public static void BuildModel(EssentialFile file)
		{
			if (file == null) return;
			foreach (var use in file.Usings)
			{
				// Usings get no namespace, and their full name is the name as written.
				Name(use, file.FileName, null, use.Name);
			}
			foreach (var ns in file.Namespaces)
			{
				Name(ns, file.FileName, ns.Name, ns.Name);
				foreach (var type in ns.Types)
				{
					Name(type, file.FileName, ns.Name, ns.Name + "." + type.Name);
					foreach (var property in type.Properties)
					{
						// This reads the full name set for the type just above, so the order
						// matters: namespace Shop, class Order, property Total gives
						// "Shop.Order.Total".
						Name(property, file.FileName, ns.Name, type.ElementInfo.FullQualifiedName + "." + property.Name);
						var typeName = property.PropertyType.TypeName;
						// Only the written name is checked, and only against this namespace. In
						// namespace Shop with class Order, a property of type Order becomes
						// "Shop.Order", "string" stays "string", and a type from elsewhere is kept
						// as written.
						bool local = ns.Types.Any(t => t.Name == typeName) || ns.Enums.Any(e => e.Name == typeName);
						property.PropertyType.FullTypeName = local && !property.PropertyType.IsPrimitive ? ns.Name + "." + typeName : typeName;
					}
				}
				foreach (var enumDef in ns.Enums)
				{
					Name(enumDef, file.FileName, ns.Name, ns.Name + "." + enumDef.Name);
				}
				foreach (var instance in ns.Instances)
				{
					BuildInstance(instance, file.FileName, ns.Name);
				}
			}
		}

		private static void BuildInstance(Instance instance, string fileName, string ns)
		{
			// Nested instances are named under the namespace, not under their parent instance. A
			// nested "home" in Shop becomes "Shop.home".
			Name(instance, fileName, ns, ns + "." + instance.Name);
			foreach (var assignment in instance.Properties)
			{
				Name(assignment, fileName, ns, instance.ElementInfo.FullQualifiedName + "." + assignment.Name);
				BuildValue(assignment.Value, fileName, ns);
			}
		}

		private static void BuildValue(Value value, string fileName, string ns)
		{
			if (value == null) return;
			// Values receive only the file name; their ElementInfo is left as it was.
			value.FileName = fileName;
			if (value.Instance != null) BuildInstance(value.Instance, fileName, ns);
			foreach (var item in value.Items)
			{
				BuildValue(item, fileName, ns);
			}
		}

		public static void BuildModel(STGroup group)
		{
			if (group == null) return;
			Name(group, group.FileName, group.Name, group.Name);
			foreach (var template in group.Templates)
			{
				Name(template, group.FileName, group.Name, group.Name + "." + template.Name);
				foreach (var call in template.Calls)
				{
					// Calls are named under the group, not under the template that makes them.
					Name(call, group.FileName, group.Name, group.Name + "." + call.Name);
				}
			}
		}

		public static void BuildModel(TransformationFile file)
		{
			if (file == null) return;
			foreach (var use in file.Usings)
			{
				Name(use, file.FileName, null, use.Name);
			}
			foreach (var ns in file.Namespaces)
			{
				Name(ns, file.FileName, ns.Name, ns.Name);
				foreach (var transformation in ns.Transformations)
				{
					Name(transformation, file.FileName, ns.Name, ns.Name + "." + transformation.Name);
					foreach (var param in transformation.FormalParams)
					{
						Name(param, file.FileName, ns.Name, transformation.ElementInfo.FullQualifiedName + "." + param.Name);
					}
				}
			}
		}

		/// <summary>
		/// Builds whichever kind of model it is given.
		/// </summary>
		public static void BuildModel(IModel model)
		{
			// Any other model kind, or null, is left untouched.
			if (model is EssentialFile) BuildModel((EssentialFile)model);
			else if (model is STGroup) BuildModel((STGroup)model);
			else if (model is TransformationFile) BuildModel((TransformationFile)model);
		}

		private static void Name(ModelElement element, string fileName, string ns, string fullName)
		{
			element.FileName = fileName;
			element.ElementInfo = new ElementInfo { Namespace = ns, FullQualifiedName = fullName };
		}
	}
}
