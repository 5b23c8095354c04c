/*
 * Interprets one transformation from a control file as a small tree-walking program. Its
 * statements loop, branch, declare and assign variables, call other transformations or templates,
 * and write rendered text to files under the output folder. Values are plain objects such as
 * decimals, strings, bools, model instances and lists; instance properties are read through
 * ModelReader and names are resolved through the resource locator. Variables live in a chain of
 * scopes created per transformation, block and loop item. Errors are written to the output and
 * thrown as TrxRuntimeException, and Execute starts the named transformation with no arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Essential.Core;
using Essential.Core.Services;
using Essential.Model;
using Essential.Model.EssentialLang;
using Essential.Model.StringTemplate;
using Essential.Model.Trx;

namespace Essential.Runtime.TransformationInterpreter
{
	public class TrxInterpreterSettings
	{
		public string ProjectBasePath { get; set; }

		public string BaseOutputDir { get; set; }

		/// <summary>
		/// Namespace.Name of the transformation to run.
		/// </summary>
		public string TransformationId { get; set; }

		public bool Trace { get; set; }
	}

	public class TrxRuntimeException : EssentialRuntimeException
	{
		public TrxRuntimeException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Runs a transformation of a control file: statements write rendered templates into files of
	/// the output folder.
	/// </summary>
	public class TrxInterpreter : ITransformationContext
	{
		private readonly TrxInterpreterSettings _settings;
		private readonly IOutputService _output;
		private readonly IResourceLocator _locator;
		private readonly ModelReader _reader;
		/// <summary>
		/// The usings and namespace of the transformation currently running; Run swaps them in for
		/// a called transformation and restores them after its body.
		/// </summary>
		private List<string> _usings = new List<string>();
		private string _namespace;

		public TrxInterpreter(TrxInterpreterSettings settings, IOutputService output, IResourceLocator locator)
		{
			_settings = settings;
			_output = output;
			_locator = locator;
			_reader = new ModelReader(locator);
		}

		private Transformation Target
		{
			get
			{
				if (string.IsNullOrEmpty(_settings.TransformationId)) return null;
				// Looked up by full qualified name on every read, so the result follows the
				// locator's current models.
				return _locator.LocateModelElement(_settings.TransformationId).OfType<Transformation>().FirstOrDefault();
			}
		}

		public bool IsValid
		{
			get { return Reasons().Count == 0; }
		}

		private List<string> Reasons()
		{
			var reasons = new List<string>();
			var target = Target;
			if (target == null)
			{
				reasons.Add(Format("Transformation {0} not found.", _settings.TransformationId));
			}
			else if (target.FormalParams.Count > 0)
			{
				// Execute passes no arguments, so a target with parameters is refused here.
				reasons.Add(Format("Transformation {0} takes parameters; only one without parameters can be run.", _settings.TransformationId));
			}
			if (string.IsNullOrEmpty(_settings.BaseOutputDir))
			{
				reasons.Add("No output directory is set.");
			}
			return reasons;
		}

		public void ReportErrors()
		{
			foreach (var reason in Reasons())
			{
				_output.WriteLine(EOutputMessageSource.Generation, reason);
			}
		}

		public void Execute()
		{
			var target = Target;
			var started = DateTime.Now;
			Log("Running transformation {0} ...", _settings.TransformationId);
			Directory.CreateDirectory(_settings.BaseOutputDir);
			// Relies on IsValid holding, because Run reads the target's file name straight away.
			Run(target, new List<object>());
			Log("Transformation {0} completed. ({1} ms)", _settings.TransformationId, (int)(DateTime.Now - started).TotalMilliseconds);
		}

		private void Log(string format, params object[] args)
		{
			if (_settings.Trace) _output.WriteLine(EOutputMessageSource.Generation, Format(format, args));
		}

		private static string Format(string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		/// <summary>
		/// Writes the message at once and returns the exception rather than throwing it, so call
		/// sites read as throw Fault(...).
		/// </summary>
		private TrxRuntimeException Fault(ModelElement at, string format, params object[] args)
		{
			var message = Format("{0}({1},{2}): error: {3}", at.FileName, at.Span.Start.Line, at.Span.Start.Column, Format(format, args));
			_output.WriteLine(EOutputMessageSource.Generation, message);
			return new TrxRuntimeException(message);
		}

		private void Run(Transformation transformation, List<object> arguments)
		{
			var file = _locator.LocateModel(transformation.FileName) as TransformationFile;
			var outerUsings = _usings;
			var outerNamespace = _namespace;
			_usings = file == null ? new List<string>() : file.Usings.Select(u => u.Name).ToList();
			_namespace = transformation.ElementInfo.Namespace;
			// A fresh root scope: a called transformation sees only its own parameters, not the
			// caller's variables. Callers supply one argument per formal parameter.
			var scope = new Scope(null);
			for (int i = 0; i < transformation.FormalParams.Count; i++)
			{
				scope.Declare(transformation.FormalParams[i].Name, arguments[i]);
			}
			RunBlock(transformation.Body, scope);
			_usings = outerUsings;
			_namespace = outerNamespace;
		}

		private void RunBlock(Block block, Scope outer)
		{
			// Each block gets its own scope, so declarations inside it end with the block, while
			// assignments can still reach outer variables.
			var scope = new Scope(outer);
			foreach (var statement in block.Statements)
			{
				RunStatement(statement, scope);
			}
		}

		private void RunStatement(Statement statement, Scope scope)
		{
			if (statement is ForeachStatement)
			{
				var loop = (ForeachStatement)statement;
				var items = Evaluate(loop.Collection, scope) as IEnumerable;
				// A string is enumerable, so it is refused explicitly instead of being looped over
				// character by character.
				if (items == null || items is string) throw Fault(loop.Collection, "'{0}' is not a list", Describe(loop.Collection));
				// The items are copied first, so the loop works on a snapshot of the collection.
				foreach (var item in items.Cast<object>().ToList())
				{
					var inner = new Scope(scope);
					inner.Declare(loop.Name, item);
					RunBlock(loop.Body, inner);
				}
			}
			else if (statement is IfStatement)
			{
				var branch = (IfStatement)statement;
				if (Condition(branch.Condition, scope)) RunBlock(branch.Then, scope);
				else if (branch.Else != null) RunBlock(branch.Else, scope);
			}
			else if (statement is FileStatement)
			{
				var write = (FileStatement)statement;
				var path = Evaluate(write.Path, scope);
				var content = Evaluate(write.Content, scope);
				if (path == null) throw Fault(write.Path, "The file name is null");
				if (content == null) throw Fault(write.Content, "The content of {0} is null", path);
				// The evaluated path is placed under the output folder, and any missing subfolders
				// are created before writing.
				var target = Path.Combine(_settings.BaseOutputDir, Text(path));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				System.IO.File.WriteAllText(target, Text(content));
				Log("Written: {0}", target);
			}
			else if (statement is VariableStatement)
			{
				var variable = (VariableStatement)statement;
				// Declaring a name again in the same scope overwrites it, while in an inner scope
				// it hides an outer variable of that name; without an initializer the value is
				// null.
				scope.Declare(variable.Name, variable.Initializer == null ? null : Evaluate(variable.Initializer, scope));
			}
			else if (statement is AssignStatement)
			{
				var assign = (AssignStatement)statement;
				// Assign updates the nearest enclosing scope that declared the name and fails if
				// none did.
				if (!scope.Assign(assign.Name, Evaluate(assign.Value, scope))) throw Fault(assign, "Unknown variable '{0}'", assign.Name);
			}
			else if (statement is CallStatement)
			{
				// The call's result is discarded.
				Evaluate(((CallStatement)statement).Call, scope);
			}
		}

		private bool Condition(Expression expression, Scope scope)
		{
			var value = Evaluate(expression, scope);
			if (!(value is bool)) throw Fault(expression, "The condition '{0}' is not a bool", Describe(expression));
			return (bool)value;
		}

		private static string Describe(Expression expression)
		{
			return expression.Name ?? expression.GetType().Name;
		}

		private static string Text(object value)
		{
			// Invariant formatting keeps numbers culture-independent, so a decimal 1.5 is written
			// as 1.5 and never as 1,5.
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private object Evaluate(Expression expression, Scope scope)
		{
			if (expression is LiteralExpression)
			{
				return ((LiteralExpression)expression).Value;
			}
			if (expression is NameExpression)
			{
				return EvaluateName((NameExpression)expression, scope);
			}
			if (expression is MemberExpression)
			{
				var member = (MemberExpression)expression;
				return Read(Evaluate(member.Target, scope), member.Name, member);
			}
			if (expression is UnaryExpression)
			{
				// Every unary expression is evaluated as the negation of a bool.
				return !Condition(((UnaryExpression)expression).Operand, scope);
			}
			if (expression is BinaryExpression)
			{
				return EvaluateBinary((BinaryExpression)expression, scope);
			}
			// Any other expression kind is taken to be a call.
			return Call((CallExpression)expression, scope);
		}

		private object EvaluateName(NameExpression expression, Scope scope)
		{
			var parts = expression.Name.Split('.');
			object value;
			int used;
			// Only the first segment is tried as a variable, and a variable takes precedence over
			// a model instance of the same name.
			if (scope.TryGet(parts[0], out value))
			{
				used = 1;
			}
			else
			{
				used = 0;
				// Longest prefix first: for a.b.c it tries a.b.c, then a.b, then a as an instance
				// visible through the file's usings; if a.b matches, c is then read as its
				// property.
				for (int i = parts.Length; i > 0 && used == 0; i--)
				{
					var instance = _locator.LocateModelElementByName<Instance>(string.Join(".", parts, 0, i), _usings).FirstOrDefault();
					if (instance != null)
					{
						value = instance;
						used = i;
					}
				}
				if (used == 0) throw Fault(expression, "Unknown identifier '{0}'", parts[0]);
			}
			for (int i = used; i < parts.Length; i++)
			{
				value = Read(value, parts[i], expression);
			}
			return value;
		}

		private object Read(object target, string property, ModelElement at)
		{
			if (target == null) throw Fault(at, "Cannot read '{0}' of a null value", property);
			var instance = target as Instance;
			if (instance == null) throw Fault(at, "Cannot read '{0}': the value is not an instance", property);
			object value;
			// An optional property the instance leaves out passes with null; only a property the
			// class lacks is a fault.
			if (!_reader.TryRead(instance, property, out value)) throw Fault(at, "Instance '{0}' has no property '{1}'", instance.Name, property);
			return value;
		}

		private object EvaluateBinary(BinaryExpression expression, Scope scope)
		{
			switch (expression.Operator)
			{
				case "&&":
					// Short-circuit: the right side is evaluated only when needed, and each side
					// that is evaluated must be a bool.
					return Condition(expression.Left, scope) && Condition(expression.Right, scope);
				case "||":
					return Condition(expression.Left, scope) || Condition(expression.Right, scope);
			}
			var left = Evaluate(expression.Left, scope);
			var right = Evaluate(expression.Right, scope);
			switch (expression.Operator)
			{
				case "==":
					// object.Equals compares decimals by value, so 2 and 2.0 are equal, while a
					// decimal never equals a string.
					return Equals(left, right);
				case "!=":
					return !Equals(left, right);
			}
			// The remaining operators add: two decimals are summed, so 2 and 3 give 5; otherwise
			// both sides are joined as text, so v and 2 give v2.
			if (left is decimal && right is decimal) return (decimal)left + (decimal)right;
			if (left == null || right == null) throw Fault(expression, "Cannot add a null value");
			return Text(left) + Text(right);
		}

		private object Call(CallExpression call, Scope scope)
		{
			// Arguments are evaluated left to right before the name is resolved.
			var arguments = call.Arguments.Select(a => Evaluate(a, scope)).ToList();
			if (call.Name == "Clone")
			{
				if (arguments.Count != 2 || arguments.Any(a => a == null)) throw Fault(call, "Clone takes a source and a target folder");
				// The source folder is relative to the project base path and the target to the
				// output folder; files already in the target are overwritten.
				var from = Path.Combine(_settings.ProjectBasePath, Text(arguments[0]));
				var to = Path.Combine(_settings.BaseOutputDir, Text(arguments[1]));
				if (!Directory.Exists(from)) throw Fault(call, "Folder not found: {0}", from);
				CopyFolder(from, to);
				Log("Cloned: {0} -> {1}", from, to);
				return null;
			}
			// Templates match only by full qualified name and are tried before transformations;
			// the argument count is not checked here, since Render pairs arguments by position.
			var template = _locator.LocateModelElement(call.Name).OfType<STTemplate>().FirstOrDefault();
			if (template != null)
			{
				var errors = new List<string>();
				var text = TemplateHelper.Render(template.FileName, template.Name, template.Parameters, arguments, _reader, errors);
				if (errors.Count > 0) throw Fault(call, "Template {0}: {1}", call.Name, string.Join("; ", errors));
				return text;
			}
			var transformation = _locator.LocateModelElement(call.Name).OfType<Transformation>().FirstOrDefault()
				?? _locator.LocateModelElementByName<Transformation>(call.Name, new List<string>(_usings) { _namespace }).FirstOrDefault();
			if (transformation == null) throw Fault(call, "Unknown transformation or template '{0}'", call.Name);
			if (transformation.FormalParams.Count != arguments.Count)
			{
				throw Fault(call, "'{0}' takes {1} arguments, not {2}", call.Name, transformation.FormalParams.Count, arguments.Count);
			}
			Run(transformation, arguments);
			return null;
		}

		private static void CopyFolder(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (var file in Directory.GetFiles(from))
			{
				System.IO.File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
			}
			foreach (var folder in Directory.GetDirectories(from))
			{
				CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
			}
		}

		private class Scope
		{
			private readonly Scope _outer;
			private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

			public Scope(Scope outer)
			{
				_outer = outer;
			}

			/// <summary>
			/// Writes to this scope only, never to an outer one.
			/// </summary>
			public void Declare(string name, object value)
			{
				_values[name] = value;
			}

			/// <summary>
			/// Looks outward from this scope, so the innermost declaration of a name wins.
			/// </summary>
			public bool TryGet(string name, out object value)
			{
				for (var s = this; s != null; s = s._outer)
				{
					if (s._values.TryGetValue(name, out value)) return true;
				}
				value = null;
				return false;
			}

			public bool Assign(string name, object value)
			{
				for (var s = this; s != null; s = s._outer)
				{
					if (s._values.ContainsKey(name))
					{
						s._values[name] = value;
						return true;
					}
				}
				return false;
			}
		}
	}
}
