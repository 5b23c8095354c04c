/*
 * Checks parsed Essential model files and transformation or control files for semantic errors,
 * reporting each finding through the error reporter at the offending element's location. Check
 * runs an EssentialCheck over each namespace of a model file; it validates type names, base
 * classes, properties and instances. Names are resolved through Resolver, which tries the file's
 * own elements first and then the project's elements via the resource locator. CheckTrx runs a
 * TrxCheck, which carries variable scopes through each transformation body and checks identifiers,
 * used namespaces and call arities against transformations and template groups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Essential.Core;
using Essential.Model;
using Essential.Model.EssentialLang;
using Essential.Model.StringTemplate;
using Essential.Model.Trx;

namespace Essential.Parser.ModelCheck
{
	/// <summary>
	/// The semantic rules of metamodels, models and control files; each finding is an error at the
	/// offending element.
	/// </summary>
	public static class ModelChecker
	{
		/// <summary>
		/// A null file is skipped; otherwise one EssentialCheck, and so one Resolver, serves every
		/// namespace of the file.
		/// </summary>
		public static void Check(Dictionary<string, IModel> parsedFiles, string fileName, EssentialFile file, IErrorReporter reporter, IResourceLocator locator)
		{
			if (file == null) return;
			var checker = new EssentialCheck(fileName, file, reporter, locator);
			foreach (var ns in file.Namespaces)
			{
				checker.CheckNamespace(ns);
			}
		}

		public static void CheckTrx(string fileName, TransformationFile file, IErrorReporter reporter, IResourceLocator locator)
		{
			if (file == null) return;
			new TrxCheck(fileName, file, reporter, locator).Run();
		}

		private static void Error(IErrorReporter reporter, ModelElement element, string format, params object[] args)
		{
			// Formats with the invariant culture so numbers in messages do not depend on the
			// machine's locale.
			reporter.ReportError(element.Location, string.Format(CultureInfo.InvariantCulture, format, args));
		}

		/// <summary>
		/// Finds the classes, enums and instances a name in one file stands for: the file's own
		/// elements first, then those of the project.
		/// </summary>
		private class Resolver
		{
			private readonly EssentialFile _file;
			private readonly IResourceLocator _locator;

			public Resolver(EssentialFile file, IResourceLocator locator)
			{
				_file = file;
				_locator = locator;
			}

			/// <summary>
			/// The namespaces a short name may come from are the caller's namespace plus every
			/// using of the file; with no file, only the given namespace.
			/// </summary>
			private List<string> Visible(string ns)
			{
				var names = new List<string> { ns };
				if (_file != null) names.AddRange(_file.Usings.Select(u => u.Name));
				return names;
			}

			private IEnumerable<ModelElement> Local()
			{
				if (_file == null) return new ModelElement[0];
				return Essential.Runtime.ResourceLocator.Elements(_file);
			}

			public T Resolve<T>(string name, string ns) where T : ModelElement
			{
				if (name == null) return null;
				var visible = Visible(ns);
				// A candidate fits when its full name equals the name as written, or when its
				// short name matches and its namespace is visible; e.g. 'Person' in namespace A
				// with 'using B;' matches A.Person or B.Person.
				Func<ModelElement, bool> fits = e => e.ElementInfo.FullQualifiedName == name || (e.Name == name && visible.Contains(e.ElementInfo.Namespace));
				// The file's own elements win, and the first one that fits is taken, so two
				// visible matches are not reported as ambiguous.
				var local = Local().OfType<T>().FirstOrDefault(e => fits(e));
				if (local != null) return local;
				string fileName = _file == null ? null : _file.FileName;
				// Elements the locator records for this same file are skipped, because that file's
				// current elements were just searched.
				return _locator.LocateModelElementByName<T>(name, visible).FirstOrDefault(e => e.FileName != fileName);
			}

			public ModelElement ResolveType(string name, string ns)
			{
				// Classes are tried before enums, so a class and an enum of the same name resolve
				// to the class.
				return (ModelElement)Resolve<TypeDef>(name, ns) ?? Resolve<EnumDef>(name, ns);
			}
		}

		private class EssentialCheck
		{
			private readonly string _fileName;
			private readonly EssentialFile _file;
			private readonly IErrorReporter _reporter;
			private readonly IResourceLocator _locator;
			private readonly Resolver _resolver;

			public EssentialCheck(string fileName, EssentialFile file, IErrorReporter reporter, IResourceLocator locator)
			{
				_fileName = fileName;
				_file = file;
				_reporter = reporter;
				_locator = locator;
				_resolver = new Resolver(file, locator);
			}

			/// <summary>
			/// An element from another file is resolved against that file's own usings; if the
			/// locator returns no EssentialFile, the new Resolver sees only the element's own
			/// namespace and has no local elements.
			/// </summary>
			private Resolver ResolverFor(ModelElement element)
			{
				if (element.FileName == _file.FileName) return _resolver;
				return new Resolver(_locator.LocateModel(element.FileName) as EssentialFile, _locator);
			}

			private TypeDef BaseOf(TypeDef type)
			{
				return type.BaseType == null ? null : ResolverFor(type).Resolve<TypeDef>(type.BaseType, type.ElementInfo.Namespace);
			}

			/// <summary>
			/// A class's properties, the base's first.
			/// </summary>
			private List<PropertyDef> AllProperties(TypeDef type)
			{
				var chain = new List<TypeDef>();
				// Walks up the base chain, inserting each class at the front, so for C : B : A the
				// list is A, B, C; the Contains test stops at a cyclic base instead of looping.
				for (var t = type; t != null && !chain.Contains(t); t = BaseOf(t)) chain.Insert(0, t);
				return chain.SelectMany(t => t.Properties).ToList();
			}

			private bool IsA(TypeDef type, TypeDef expected)
			{
				var seen = new HashSet<TypeDef>();
				// Compares full names rather than references, since the same class may be reached
				// through different resolvers; the seen set ends the walk on a cycle.
				for (var t = type; t != null && seen.Add(t); t = BaseOf(t))
				{
					if (t.ElementInfo.FullQualifiedName == expected.ElementInfo.FullQualifiedName) return true;
				}
				return false;
			}

			public void CheckNamespace(NamespaceDef ns)
			{
				var names = new HashSet<string>();
				foreach (var type in ns.Types.Cast<ModelElement>().Concat(ns.Enums))
				{
					// A type is also a duplicate when another file of the project defines a class
					// or enum of that name in a namespace of the same name; classes and enums
					// share one name set.
					bool elsewhere = _locator.LocateModelElementByName<ModelElement>(type.Name, new[] { ns.Name })
						.Any(e => (e is TypeDef || e is EnumDef) && e.FileName != _file.FileName);
					if (!names.Add(type.Name) || elsewhere)
					{
						Error(_reporter, type, "Duplicate type '{0}' in namespace '{1}'", type.Name, ns.Name);
					}
				}
				foreach (var type in ns.Types)
				{
					CheckType(type);
				}
				// One name set serves all instances of the namespace, including nested instance
				// values, because CheckValue passes it down to CheckInstance.
				var instanceNames = new HashSet<string>();
				foreach (var instance in ns.Instances)
				{
					CheckInstance(instance, instanceNames);
				}
			}

			private void CheckType(TypeDef type)
			{
				if (type.BaseType != null)
				{
					// The base is resolved as a class or an enum, so an enum named as a base gets
					// its own message instead of 'unknown'.
					var baseType = _resolver.ResolveType(type.BaseType, type.ElementInfo.Namespace);
					if (baseType == null)
					{
						Error(_reporter, type, "Unknown base class '{0}' of '{1}'", type.BaseType, type.Name);
					}
					else if (!(baseType is TypeDef))
					{
						Error(_reporter, type, "Base '{0}' of '{1}' is not a class", type.BaseType, type.Name);
					}
				}
				foreach (var property in type.Properties)
				{
					// Primitive property types are not resolved here; only named types must
					// resolve.
					if (!property.PropertyType.IsPrimitive && _resolver.ResolveType(property.PropertyType.TypeName, type.ElementInfo.Namespace) == null)
					{
						Error(_reporter, property, "Unknown type '{0}' of property '{1}'", property.PropertyType.TypeName, property.Name);
					}
				}
				var inherited = new HashSet<string>();
				foreach (var property in AllProperties(type))
				{
					// AllProperties lists bases first, so the second sighting of a name belongs to
					// the more derived class. It is reported only when declared by this class;
					// e.g. base A and class B both declaring Name report B's Name. A repeat within
					// A alone is reported when A itself is checked.
					if (!inherited.Add(property.Name) && type.Properties.Contains(property))
					{
						Error(_reporter, property, "Duplicate property '{0}' in class '{1}'", property.Name, type.Name);
					}
				}
			}

			private void CheckInstance(Instance instance, HashSet<string> names)
			{
				// A duplicate is a name already seen in this namespace of this file, or one the
				// locator knows as an instance in the same namespace from another file.
				if (!names.Add(instance.Name)
					|| _locator.LocateModelElementByName<Instance>(instance.Name, new[] { instance.ElementInfo.Namespace }).Any(i => i.FileName != _file.FileName))
				{
					Error(_reporter, instance, "Duplicate instance '{0}' in namespace '{1}'", instance.Name, instance.ElementInfo.Namespace);
				}
				var resolved = _resolver.ResolveType(instance.TypeName, instance.ElementInfo.Namespace);
				var type = resolved as TypeDef;
				if (resolved == null)
				{
					Error(_reporter, instance, "Unknown type '{0}' of instance '{1}'", instance.TypeName, instance.Name);
				}
				else if (type == null)
				{
					Error(_reporter, instance, "'{0}' of instance '{1}' is not a class", instance.TypeName, instance.Name);
				}
				else if (type.Abstract)
				{
					Error(_reporter, instance, "Class '{0}' of instance '{1}' is abstract", instance.TypeName, instance.Name);
				}
				// If the type is not a class, properties stays null. Assignments are still walked
				// for references and nested instances, but no unknown-property, fit or compulsory
				// checks follow. An abstract class still gets these checks.
				var properties = type == null ? null : AllProperties(type);
				foreach (var assignment in instance.Properties)
				{
					var property = properties == null ? null : properties.FirstOrDefault(p => p.Name == assignment.Name);
					if (properties != null && property == null)
					{
						Error(_reporter, assignment, "Unknown property '{0}' of class '{1}'", assignment.Name, type.Name);
					}
					// A list is allowed when the property is multivalued or unknown.
					CheckValue(assignment.Value, property, type, property == null || !property.Cardinality.IsUnivalued, names);
				}
				if (properties != null)
				{
					// Every compulsory property of the class or its bases must be assigned by
					// name.
					foreach (var property in properties.Where(p => p.Cardinality.IsCompulsory && instance.Properties.All(a => a.Name != p.Name)))
					{
						Error(_reporter, instance, "Missing compulsory property '{0}' in instance '{1}'", property.Name, instance.Name);
					}
				}
			}

			private void CheckValue(Value value, PropertyDef property, TypeDef owner, bool listAllowed, HashSet<string> names)
			{
				if (value.Kind == ValueKind.List)
				{
					// A list given where none is allowed is reported, but its items are still
					// checked.
					if (!listAllowed) Mismatch(value, property);
					// Items recurse with lists forbidden, so a list nested in a list is a
					// mismatch.
					foreach (var item in value.Items) CheckValue(item, property, owner, false, names);
					return;
				}
				if (value.Kind == ValueKind.Instance)
				{
					CheckInstance(value.Instance, names);
				}
				Instance referenced = null;
				if (value.Kind == ValueKind.Reference)
				{
					// References resolve against the namespace whose source span encloses the
					// value, found by position.
					referenced = _resolver.Resolve<Instance>(value.Text, owner == null ? null : CurrentNamespace(value));
					// Enum values are written as bare references, so an unresolved reference is no
					// error when the property's type is an enum.
					bool enumValue = property != null && ResolveOf(property, owner) is EnumDef;
					if (referenced == null && !enumValue)
					{
						Error(_reporter, value, "Unresolved reference '{0}'", value.Text);
						// Stops after an unresolved reference, so the same value does not also get
						// a mismatch.
						return;
					}
				}
				if (property == null) return;
				// A multivalued property needs its values inside a list, so a single value given
				// directly is a mismatch; list items arrive with listAllowed false and go on to
				// Fits.
				if (listAllowed && property.Cardinality.IsUnivalued == false)
				{
					Mismatch(value, property);
					return;
				}
				if (!Fits(value, property, owner, referenced ?? value.Instance)) Mismatch(value, property);
			}

			private string CurrentNamespace(Value value)
			{
				// The first namespace of the file whose span contains the value's span, or null
				// when none does.
				var ns = _file.Namespaces.FirstOrDefault(n => Contains(n.Span, value.Span));
				return ns == null ? null : ns.Name;
			}

			private static bool Contains(SourceSpan outer, SourceSpan inner)
			{
				// Compares line first, then column, at both ends, so the containment is inclusive;
				// e.g. outer 3:1–9:2 contains 5:4–5:10.
				return outer != null && inner != null
					&& (outer.Start.Line < inner.Start.Line || (outer.Start.Line == inner.Start.Line && outer.Start.Column <= inner.Start.Column))
					&& (outer.End.Line > inner.End.Line || (outer.End.Line == inner.End.Line && outer.End.Column >= inner.End.Column));
			}

			private ModelElement ResolveOf(PropertyDef property, TypeDef owner)
			{
				// The type name is resolved from the file of the class that declares the property,
				// which may be a base in another file with different usings.
				var declaring = owner == null ? null : AllTypes(owner).FirstOrDefault(t => t.Properties.Contains(property));
				return ResolverFor((ModelElement)declaring ?? property).ResolveType(property.PropertyType.TypeName, property.ElementInfo.Namespace);
			}

			private IEnumerable<TypeDef> AllTypes(TypeDef type)
			{
				var seen = new HashSet<TypeDef>();
				for (var t = type; t != null && seen.Add(t); t = BaseOf(t)) yield return t;
			}

			private bool Fits(Value value, PropertyDef property, TypeDef owner, Instance instance)
			{
				switch (property.PropertyType.TypeName)
				{
					case "string":
						return value.Kind == ValueKind.String;
					case "bool":
						return value.Kind == ValueKind.Bool;
					case "int":
					case "long":
						long whole;
						// Whole numbers must parse as a long with at most a leading sign: '12' and
						// '-3' fit, '1.5' does not.
						return value.Kind == ValueKind.Number && long.TryParse(value.Text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole);
					case "decimal":
						return value.Kind == ValueKind.Number;
					case "date":
						DateTime date;
						// Dates are string values in exactly the form yyyy-MM-dd, so a value with
						// a time part or another field order does not fit.
						return value.Kind == ValueKind.String && DateTime.TryParseExact(value.Text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
				}
				var target = ResolveOf(property, owner);
				var enumDef = target as EnumDef;
				if (enumDef != null)
				{
					// The reference text must be one of the enum's value names.
					return value.Kind == ValueKind.Reference && enumDef.Values.Contains(value.Text);
				}
				var expected = target as TypeDef;
				// An unresolved property type lets any value pass, since CheckType already
				// reported it. A class-typed property needs a referenced or nested instance.
				if (expected == null || instance == null) return expected == null;
				// The instance's class is resolved from the instance's own file and must be the
				// expected class or derive from it.
				var actual = ResolverFor(instance).Resolve<TypeDef>(instance.TypeName, instance.ElementInfo.Namespace);
				return actual != null && IsA(actual, expected);
			}

			private void Mismatch(Value value, PropertyDef property)
			{
				// Multivalued properties are shown as List<T>, e.g. 'List<string>' for a
				// multivalued string property.
				Error(_reporter, value, "Value does not fit property '{0}' of type '{1}{2}'", property.Name,
					property.Cardinality.IsUnivalued ? "" : "List<", property.PropertyType.TypeName + (property.Cardinality.IsUnivalued ? "" : ">"));
			}
		}

		private class TrxCheck
		{
			private readonly TransformationFile _file;
			private readonly IErrorReporter _reporter;
			private readonly IResourceLocator _locator;
			private readonly List<string> _usings;

			public TrxCheck(string fileName, TransformationFile file, IErrorReporter reporter, IResourceLocator locator)
			{
				_file = file;
				_reporter = reporter;
				_locator = locator;
				_usings = file.Usings.Select(u => u.Name).ToList();
			}

			public void Run()
			{
				// A using is known when any namespace of the project or of this file has that
				// name.
				var known = _locator.GetAllNamespacesInProject().Concat(_file.Namespaces.Select(n => n.Name)).ToList();
				foreach (var use in _file.Usings.Where(u => !known.Contains(u.Name)))
				{
					Error(_reporter, use, "Unknown namespace '{0}'", use.Name);
				}
				foreach (var ns in _file.Namespaces)
				{
					foreach (var transformation in ns.Transformations.OfType<Transformation>())
					{
						// Each transformation starts with only its parameter names in scope.
						var scope = new List<string>(transformation.FormalParams.Select(p => p.Name));
						CheckBlock(transformation.Body, ns.Name, scope);
					}
				}
			}

			private void CheckBlock(Block block, string ns, List<string> scope)
			{
				if (block == null) return;
				// The block gets a copy of the scope, so its declarations are visible to its later
				// statements and vanish when it ends.
				var inner = new List<string>(scope);
				foreach (var statement in block.Statements)
				{
					CheckStatement(statement, ns, inner);
				}
			}

			private void CheckStatement(Statement statement, string ns, List<string> scope)
			{
				if (statement is ForeachStatement)
				{
					var loop = (ForeachStatement)statement;
					CheckExpression(loop.Collection, ns, scope);
					// The loop variable is visible only inside the loop body.
					CheckBlock(loop.Body, ns, new List<string>(scope) { loop.Name });
				}
				else if (statement is IfStatement)
				{
					var branch = (IfStatement)statement;
					CheckExpression(branch.Condition, ns, scope);
					CheckBlock(branch.Then, ns, scope);
					CheckBlock(branch.Else, ns, scope);
				}
				else if (statement is FileStatement)
				{
					CheckExpression(((FileStatement)statement).Path, ns, scope);
					CheckExpression(((FileStatement)statement).Content, ns, scope);
				}
				else if (statement is VariableStatement)
				{
					CheckExpression(((VariableStatement)statement).Initializer, ns, scope);
					// The name is added after the initializer is checked, so an initializer naming
					// its own variable is reported.
					scope.Add(statement.Name);
				}
				else if (statement is AssignStatement)
				{
					// Only declared variables may be assigned; instance names count in expressions
					// but not here.
					if (!scope.Contains(statement.Name)) Error(_reporter, statement, "Undeclared identifier '{0}'", statement.Name);
					CheckExpression(((AssignStatement)statement).Value, ns, scope);
				}
				else if (statement is CallStatement)
				{
					CheckExpression(((CallStatement)statement).Call, ns, scope);
				}
			}

			private void CheckExpression(Expression expression, string ns, List<string> scope)
			{
				if (expression is NameExpression)
				{
					// Only the first segment is named in the message, e.g. 'x' for 'x.Name'.
					if (!IsKnownName(expression.Name, scope)) Error(_reporter, expression, "Undeclared identifier '{0}'", expression.Name.Split('.')[0]);
				}
				else if (expression is MemberExpression)
				{
					// Member names are not checked, only the target.
					CheckExpression(((MemberExpression)expression).Target, ns, scope);
				}
				else if (expression is UnaryExpression)
				{
					CheckExpression(((UnaryExpression)expression).Operand, ns, scope);
				}
				else if (expression is BinaryExpression)
				{
					CheckExpression(((BinaryExpression)expression).Left, ns, scope);
					CheckExpression(((BinaryExpression)expression).Right, ns, scope);
				}
				else if (expression is CallExpression)
				{
					var call = (CallExpression)expression;
					// Arguments are checked before the call itself, so their errors appear even
					// when the callee is unknown.
					foreach (var argument in call.Arguments) CheckExpression(argument, ns, scope);
					CheckCall(call, ns);
				}
			}

			/// <summary>
			/// A variable (then its properties), or an instance named in full or in a used namespace.
			/// </summary>
			private bool IsKnownName(string name, List<string> scope)
			{
				var parts = name.Split('.');
				// 'item.Name' is known when 'item' is in scope. Otherwise a dotted prefix must
				// name an instance in a used namespace, trying 'A.B.C', then 'A.B', then 'A'.
				if (scope.Contains(parts[0])) return true;
				for (int i = parts.Length; i > 0; i--)
				{
					var prefix = string.Join(".", parts, 0, i);
					if (_locator.LocateModelElementByName<Instance>(prefix, _usings).Count > 0) return true;
				}
				return false;
			}

			private void CheckCall(CallExpression call, string ns)
			{
				int declared;
				// Clone is built in and takes two arguments.
				if (call.Name == "Clone")
				{
					declared = 2;
				}
				else
				{
					int dot = call.Name.LastIndexOf('.');
					// A name is a template call when the part before its last dot names a
					// namespace holding templates, e.g. 'Html.Page' with group Html. Otherwise it
					// is looked up as a transformation.
					bool isGroup = dot >= 0 && _locator.LocateModelElementByType<STTemplate>(new[] { call.Name.Substring(0, dot) }).Count > 0;
					if (isGroup)
					{
						var template = _locator.LocateModelElement(call.Name).OfType<STTemplate>().FirstOrDefault();
						if (template == null)
						{
							Error(_reporter, call, "Unknown template '{0}'", call.Name);
							return;
						}
						declared = template.Parameters.Count;
					}
					else
					{
						var target = FindTransformation(call.Name, ns);
						if (target == null)
						{
							Error(_reporter, call, "Unknown transformation or template '{0}'", call.Name);
							return;
						}
						declared = target.FormalParams.Count;
					}
				}
				// e.g. a template Page(title) called as Html.Page(a, b) reports that 'Html.Page'
				// takes 1 arguments, not 2.
				if (declared != call.Arguments.Count)
				{
					Error(_reporter, call, "'{0}' takes {1} arguments, not {2}", call.Name, declared, call.Arguments.Count);
				}
			}

			private TransformationDef FindTransformation(string name, string ns)
			{
				// Searches every namespace of this file, by full name or by short name in the
				// calling namespace. Only then does it ask the project, through the usings plus
				// that namespace.
				var local = _file.Namespaces.SelectMany(n => n.Transformations)
					.FirstOrDefault(t => t.ElementInfo.FullQualifiedName == name || (t.Name == name && t.ElementInfo.Namespace == ns));
				if (local != null) return local;
				var namespaces = new List<string>(_usings) { ns };
				return _locator.LocateModelElementByName<TransformationDef>(name, namespaces).FirstOrDefault();
			}
		}
	}
}
