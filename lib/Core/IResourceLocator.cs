/*
 * Declares lookups over the models parsed from a project's files. Elements can be found by type,
 * by name or by full qualified name, within given namespaces. Classes can be seen as composite
 * types, with or without inherited properties. The interface also adds a parsed model for a file
 * and clears what it holds.
 */
using System.Collections.Generic;
using Essential.Core.Types;

namespace Essential.Core
{
	/// <summary>
	/// Finds models and their elements among the files of the open project.
	/// </summary>
	public interface IResourceLocator
	{
		ICompositeTypeProvider CompositeTypeProvider { get; }

		IList<string> GetAllNamespacesInProject();

		IList<T> LocateModelElementByType<T>(IEnumerable<string> namespaces) where T : class;

		IList<T> LocateModelElementByName<T>(string name, IEnumerable<string> namespaces) where T : class;

		IList<string> GetQualifiedNamesFor<T>(string name, IEnumerable<string> namespaces) where T : class;

		IList<string> LocateUniqueFullQualifiedNamesForTypes(string typeName, IEnumerable<string> namespaces);

		ICompositeType GetCompositeType(string qualifiedName, bool includeInherited);

		IModel LocateModel(string file);

		IModel LocateModel(string file, IErrorReporter errorReporter);

		IList<IModelElement> LocateModelElement(string fullQualifiedName);

		void AddParsedFileModel(string file, IModel model, bool replaceErrors);

		void Clear();
	}
}
