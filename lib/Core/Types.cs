using System.Collections.Generic;

namespace Essential.Core.Types
{
	/// <summary>
	/// A class seen as the list of its properties.
	/// </summary>
	public interface ICompositeType
	{
		IList<IProperty> TypeDefinitions { get; }
	}

	public interface ICompositeTypeProvider
	{
		ICompositeType GetType(string qualifiedName);
	}

	public interface IType
	{
		string FullTypeName { get; }
	}

	public interface ICardinality
	{
		bool IsUnivalued { get; }

		bool IsCompulsory { get; }
	}

	public interface IProperty
	{
		string Name { get; }

		IType Type { get; }

		ICardinality Cardinality { get; }
	}
}
