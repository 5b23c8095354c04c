/*
 * Resolves names and types across the files of the current project by parsing files on demand and
 * keeping each model in a dictionary keyed by normalized full path. Whole-project queries go
 * through LocateModel, which reuses the cached model or parses the file without checking; the
 * overload taking a reporter always reparses and also runs the checker. Elements flattens each
 * model into its named elements, and the name, namespace and type queries filter that sequence.
 * GetCompositeType assembles a class's properties, inherited ones first, resolving their type
 * names against the file's usings. Setting Project or calling Clear empties the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Essential.Core;
using Essential.Core.Naming;
using Essential.Core.Types;
using Essential.Model;
using Essential.Model.EssentialLang;
using Essential.Model.Project;
using Essential.Model.StringTemplate;
using Essential.Model.Trx;
using Essential.Parser;
using Essential.Parser.ModelCheck;

namespace Essential.Runtime
{
	/// <summary>
	/// Answers queries over the files of the open project. Each file is parsed on demand and its
	/// model cached by full path; the editor hands in the latest good model of an open file.
	/// </summary>
	public class ResourceLocator : IResourceLocator, ICompositeTypeProvider
	{
		/// <summary>
		/// Keyed by the result of GetFullPath; every access holds a lock on this dictionary, while
		/// parsing itself runs outside the lock.
		/// </summary>
		private readonly Dictionary<string, IModel> _models = new Dictionary<string, IModel>();
		private EssentialProject _project;

		public EssentialProject Project
		{
			get { return _project; }
			set
			{
				_project = value;
				// Models of the previous project are dropped so that paths and names are resolved
				// afresh.
				Clear();
			}
		}

		public ICompositeTypeProvider CompositeTypeProvider
		{
			get { return this; }
		}

		ICompositeType ICompositeTypeProvider.GetType(string qualifiedName)
		{
			return GetCompositeType(qualifiedName, true);
		}

		public void Clear()
		{
			lock (_models)
			{
				_models.Clear();
			}
		}

		private string GetFullPath(string file)
		{
			// Relative paths are taken from the project's load directory and then normalized, so
			// one file reached through different relative spellings shares a single cache entry.
			if (!Path.IsPathRooted(file) && _project != null && _project.LoadFromDirectory != null)
			{
				file = Path.Combine(_project.LoadFromDirectory, file);
			}
			return Path.GetFullPath(file);
		}

		private IEnumerable<string> ProjectFiles()
		{
			if (_project == null || _project.Content == null || _project.Content.File == null)
			{
				// Without a project or a file list, every whole-project query sees no models.
				return new string[0];
			}
			return _project.Content.File.Select(f => GetFullPath(f.Path)).ToList();
		}

		public void AddParsedFileModel(string file, IModel model, bool replaceErrors)
		{
			// a null model keeps the last good one
			if (model == null) return;
			lock (_models)
			{
				// A model handed in here replaces whatever is cached for that file, including one
				// parsed from disk.
				_models[GetFullPath(file)] = model;
			}
		}

		public IModel LocateModel(string file)
		{
			var path = GetFullPath(file);
			lock (_models)
			{
				IModel cached;
				if (_models.TryGetValue(path, out cached)) return cached;
			}
			// Not cached: the file is parsed without checking, its errors go to a throwaway
			// reporter, and only a model free of parse errors comes back.
			return Load(path, new PegErrorReporter(), false);
		}

		public IModel LocateModel(string file, IErrorReporter errorReporter)
		{
			// Always parses from disk, bypassing the cache but refreshing it, and reports into the
			// caller's reporter.
			return Load(GetFullPath(file), errorReporter ?? new PegErrorReporter(), true);
		}

		private static IParser2 ParserFor(string file)
		{
			// A file of any other kind has no parser, which Load turns into a null model.
			if (Utils.IsEssentialMetamodeFile(file) || Utils.IsEssentialModelFile(file)) return new EssentialParser2();
			if (Utils.IsTemplateFile(file)) return new StringTemplateParser2();
			if (Utils.IsControlFile(file) || Utils.IsTransformationFile(file)) return new TrxParser2();
			return null;
		}

		/// <summary>
		/// Parses a file with the parser of its kind, reports its errors (and, when asked, what
		/// the checker finds) and gives null when there are any.
		/// </summary>
		private IModel Load(string path, IErrorReporter reporter, bool check)
		{
			var parser = ParserFor(path);
			// Missing files and unknown kinds give null without reporting anything.
			if (parser == null || !System.IO.File.Exists(path)) return null;
			var fileReporter = reporter as IFileErrorReporter;
			if (fileReporter != null) fileReporter.CurrentFileName = path;
			// The reporter may already hold errors from other files, so success is judged by the
			// growth of its count and not by zero.
			int errorsBefore = reporter.ErrorCount;
			parser.CreateParser();
			var model = parser.Parse(path, System.IO.File.ReadAllText(path), reporter);
			ModelInfoBuilder.BuildModel(model);
			// A file with parse errors is neither cached nor returned.
			if (reporter.ErrorCount > errorsBefore) return null;
			lock (_models)
			{
				// Cached before checking, so a model the checker rejects is still kept, and a
				// later single-argument LocateModel returns it even though this call gives null.
				_models[path] = model;
			}
			if (check)
			{
				if (model is EssentialFile)
				{
					ModelChecker.Check(new Dictionary<string, IModel>(), path, (EssentialFile)model, reporter, this);
				}
				else if (model is TransformationFile)
				{
					ModelChecker.CheckTrx(path, (TransformationFile)model, reporter, this);
				}
			}
			return reporter.ErrorCount > errorsBefore ? null : model;
		}

		private IList<IModel> AllModels()
		{
			return ProjectFiles().Select(LocateModel).Where(m => m != null).ToList();
		}

		/// <summary>
		/// The named elements of a model: types, enums, instances (nested ones too), templates and
		/// transformations.
		/// </summary>
		public static IEnumerable<ModelElement> Elements(IModel model)
		{
			var essential = model as EssentialFile;
			if (essential != null)
			{
				foreach (var ns in essential.Namespaces)
				{
					foreach (var type in ns.Types) yield return type;
					foreach (var enumDef in ns.Enums) yield return enumDef;
					foreach (var instance in ns.Instances.SelectMany(AllInstances)) yield return instance;
				}
			}
			var group = model as STGroup;
			if (group != null)
			{
				foreach (var template in group.Templates) yield return template;
			}
			var trx = model as TransformationFile;
			if (trx != null)
			{
				foreach (var transformation in trx.Namespaces.SelectMany(n => n.Transformations)) yield return transformation;
			}
		}

		private static IEnumerable<Instance> AllInstances(Instance instance)
		{
			yield return instance;
			// Depth first: an instance is yielded before the instances nested in its property
			// values, so an Order holding two Lines yields Order, Line, Line.
			foreach (var nested in instance.Properties.SelectMany(p => NestedInstances(p.Value)))
			{
				foreach (var inner in AllInstances(nested)) yield return inner;
			}
		}

		private static IEnumerable<Instance> NestedInstances(Value value)
		{
			if (value == null) yield break;
			if (value.Instance != null) yield return value.Instance;
			// Instances inside list items are found at any depth.
			foreach (var item in value.Items.SelectMany(NestedInstances)) yield return item;
		}

		private IEnumerable<ModelElement> AllElements()
		{
			return AllModels().SelectMany(Elements);
		}

		private static bool InNamespaces(ModelElement element, IEnumerable<string> namespaces)
		{
			// A null namespace list matches every namespace.
			return namespaces == null || namespaces.Contains(element.ElementInfo.Namespace);
		}

		public IList<string> GetAllNamespacesInProject()
		{
			var names = new List<string>();
			foreach (var model in AllModels())
			{
				if (model is EssentialFile) names.AddRange(((EssentialFile)model).Namespaces.Select(n => n.Name));
				if (model is STGroup) names.Add(((STGroup)model).Name);
				if (model is TransformationFile) names.AddRange(((TransformationFile)model).Namespaces.Select(n => n.Name));
			}
			return names.Distinct().ToList();
		}

		public IList<T> LocateModelElementByType<T>(IEnumerable<string> namespaces) where T : class
		{
			// Materialized once because the filter below runs once per element.
			var list = namespaces == null ? null : namespaces.ToList();
			return AllElements().Where(e => InNamespaces(e, list)).OfType<T>().ToList();
		}

		/// <summary>
		/// A qualified name is matched whole; a simple one in the given namespaces.
		/// </summary>
		public IList<T> LocateModelElementByName<T>(string name, IEnumerable<string> namespaces) where T : class
		{
			var list = namespaces == null ? null : namespaces.ToList();
			// With namespaces [Shop], the name Shop.Order matches by full name in any namespace,
			// while Order matches an element named Order only inside Shop.
			return AllElements().Where(e => e.ElementInfo.FullQualifiedName == name || (e.Name == name && InNamespaces(e, list)))
				.OfType<T>().ToList();
		}

		public IList<string> GetQualifiedNamesFor<T>(string name, IEnumerable<string> namespaces) where T : class
		{
			// Several matches sharing one full name, such as the same file listed twice in the
			// project, collapse into one entry.
			return LocateModelElementByName<T>(name, namespaces).Cast<ModelElement>()
				.Select(e => e.ElementInfo.FullQualifiedName).Distinct().ToList();
		}

		public IList<string> LocateUniqueFullQualifiedNamesForTypes(string typeName, IEnumerable<string> namespaces)
		{
			return GetQualifiedNamesFor<TypeDef>(typeName, namespaces);
		}

		public IList<IModelElement> LocateModelElement(string fullQualifiedName)
		{
			return AllElements().Where(e => e.ElementInfo.FullQualifiedName == fullQualifiedName).Cast<IModelElement>().ToList();
		}

		/// <summary>
		/// The namespaces a name in the given file and namespace can be found in: its own, then the
		/// file's 'using' and 'extends' namespaces.
		/// </summary>
		private IList<string> VisibleNamespaces(ModelElement element)
		{
			var names = new List<string> { element.ElementInfo.Namespace };
			// Besides the element's own namespace, only the file's using directives add
			// namespaces.
			var file = AllModels().OfType<EssentialFile>().FirstOrDefault(f => f.FileName == element.FileName);
			if (file != null) names.AddRange(file.Usings.Select(u => u.Name));
			return names;
		}

		/// <summary>
		/// The class or enum a type name written in the given element stands for, or null.
		/// </summary>
		private ModelElement ResolveType(string typeName, ModelElement context)
		{
			// When the name matches several elements, the first class or enum wins.
			var found = LocateModelElementByName<ModelElement>(typeName, VisibleNamespaces(context))
				.FirstOrDefault(e => e is TypeDef || e is EnumDef);
			return found;
		}

		public ICompositeType GetCompositeType(string qualifiedName, bool includeInherited)
		{
			var type = AllElements().OfType<TypeDef>().FirstOrDefault(t => t.ElementInfo.FullQualifiedName == qualifiedName);
			if (type == null) return null;
			var properties = new List<IProperty>();
			// The seen set stops the recursion when a base chain loops back on itself.
			AddProperties(type, includeInherited, properties, new HashSet<TypeDef>());
			return new CompositeType { TypeDefinitions = properties };
		}

		private void AddProperties(TypeDef type, bool includeInherited, List<IProperty> properties, HashSet<TypeDef> seen)
		{
			if (!seen.Add(type)) return;
			// Base properties are added first, so inherited ones come before the type's own in the
			// list.
			if (includeInherited && type.BaseType != null)
			{
				var baseType = ResolveType(type.BaseType, type) as TypeDef;
				if (baseType != null) AddProperties(baseType, true, properties, seen);
			}
			foreach (var property in type.Properties)
			{
				if (!property.PropertyType.IsPrimitive)
				{
					var resolved = ResolveType(property.PropertyType.TypeName, type);
					// The resolved full name is written into the shared property object, so the
					// cached model carries it afterwards.
					if (resolved != null) property.PropertyType.FullTypeName = resolved.ElementInfo.FullQualifiedName;
				}
				properties.Add(property);
			}
		}

		private class CompositeType : ICompositeType
		{
			public IList<IProperty> TypeDefinitions { get; set; }
		}
	}
}
