using System.Collections.Generic;
using Essential.Core;
using Essential.Core.Types;

namespace Essential.Model.EssentialLang
{
	/// <summary>
	/// A parsed .meta or .ess file.
	/// </summary>
	public class EssentialFile : IModel
	{
		public EssentialFile()
		{
			Usings = new List<UsingDef>();
			Namespaces = new List<NamespaceDef>();
		}

		public string FileName { get; set; }

		/// <summary>
		/// The 'using' and 'extends' lines, in file order.
		/// </summary>
		public List<UsingDef> Usings { get; private set; }

		public List<NamespaceDef> Namespaces { get; private set; }
	}

	public class UsingDef : ModelElement
	{
		public bool IsExtends { get; set; }
	}

	public class NamespaceDef : ModelElement
	{
		public NamespaceDef()
		{
			Types = new List<TypeDef>();
			Enums = new List<EnumDef>();
			Instances = new List<Instance>();
		}

		public List<TypeDef> Types { get; private set; }

		public List<EnumDef> Enums { get; private set; }

		public List<Instance> Instances { get; private set; }
	}

	public class TypeDef : ModelElement
	{
		public TypeDef()
		{
			Properties = new List<PropertyDef>();
		}

		public bool Abstract { get; set; }

		/// <summary>
		/// The base class as written, or null.
		/// </summary>
		public string BaseType { get; set; }

		public List<PropertyDef> Properties { get; private set; }
	}

	public class PropertyType : IType
	{
		public static readonly string[] Primitives = { "string", "bool", "int", "long", "decimal", "date" };

		/// <summary>
		/// The name as written.
		/// </summary>
		public string TypeName { get; set; }

		/// <summary>
		/// The primitive's name or the type's full name once known; the written name until then.
		/// </summary>
		public string FullTypeName { get; set; }

		public bool IsPrimitive
		{
			get { return System.Array.IndexOf(Primitives, TypeName) >= 0; }
		}

		public override string ToString()
		{
			return FullTypeName;
		}
	}

	public class Cardinality : ICardinality
	{
		public bool IsUnivalued { get; set; }

		public bool IsCompulsory { get; set; }
	}

	public class PropertyDef : ModelElement, IProperty
	{
		public PropertyDef()
		{
			PropertyType = new PropertyType();
			PropertyCardinality = new Cardinality();
		}

		public PropertyType PropertyType { get; private set; }

		public Cardinality PropertyCardinality { get; private set; }

		public bool Composition { get; set; }

		public IType Type
		{
			get { return PropertyType; }
		}

		public ICardinality Cardinality
		{
			get { return PropertyCardinality; }
		}
	}

	public class EnumDef : ModelElement
	{
		public EnumDef()
		{
			Values = new List<string>();
		}

		public List<string> Values { get; private set; }
	}

	public class Instance : ModelElement
	{
		public Instance()
		{
			Properties = new List<PropertyAssignment>();
		}

		public string TypeName { get; set; }

		public List<PropertyAssignment> Properties { get; private set; }
	}

	public class PropertyAssignment : ModelElement
	{
		public Value Value { get; set; }
	}

	public enum ValueKind
	{
		String,
		Number,
		Bool,
		Reference,
		Instance,
		List
	}

	/// <summary>
	/// A property's value: a literal, a reference by name, a nested instance or a list of values.
	/// </summary>
	public class Value : ModelElement
	{
		public Value()
		{
			Items = new List<Value>();
		}

		public ValueKind Kind { get; set; }

		/// <summary>
		/// The literal's text (a string without its quotes) or the referenced name.
		/// </summary>
		public string Text { get; set; }

		public Instance Instance { get; set; }

		public List<Value> Items { get; private set; }
	}
}
