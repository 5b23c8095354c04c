/*
 * Builds navigation trees for three parsed models: Essential files, string template groups and
 * transformation files. Each Visit returns a detached root labelled with the file name, or null
 * for a null model. Every child is created through Node, which adds it to its parent, uses one
 * image for both the normal and selected states, and tags the node with its model element. The
 * Essential and transformation visitors recurse, through instance property values and through
 * nested statement blocks.
 */
using System.Windows.Forms;
using Essential.Model;
using Essential.Model.EssentialLang;
using Essential.Model.StringTemplate;
using Essential.Model.Trx;

namespace Essential.Editor.TreeVisitors
{
	/// <summary>
	/// Shared by the visitors: a node for an element, tagged with it, with an image of the model
	/// explorer's list.
	/// </summary>
	public abstract class TreeVisitorBase
	{
		protected static TreeNode Node(TreeNode parent, string text, string imageKey, object element)
		{
			// The node is attached before it is returned, so callers keep it only to add children
			// of their own.
			var node = new TreeNode(text) { ImageKey = imageKey, SelectedImageKey = imageKey, Tag = element };
			parent.Nodes.Add(node);
			return node;
		}
	}

	/// <summary>
	/// Usings, namespaces, classes with their properties, enums and instances of a .meta or .ess
	/// file.
	/// </summary>
	public class EssentialModel4TreeVisitor : TreeVisitorBase
	{
		public TreeNode Visit(EssentialFile file)
		{
			if (file == null) return null;
			// The root has no tag or image, unlike every node beneath it.
			var root = new TreeNode(file.FileName);
			foreach (var use in file.Usings)
			{
				Node(root, (use.IsExtends ? "extends " : "using ") + use.Name, "Using", use);
			}
			foreach (var ns in file.Namespaces)
			{
				var nsNode = Node(root, ns.Name, "Namespace", ns);
				foreach (var type in ns.Types)
				{
					// A class with a base type is shown as, e.g., "Car : Vehicle".
					var typeNode = Node(nsNode, type.Name + (type.BaseType == null ? "" : " : " + type.BaseType), "Class", type);
					foreach (var property in type.Properties)
					{
						// A multivalued property is shown as a list, e.g. "wheels : List<Wheel>".
						var typeName = property.Cardinality.IsUnivalued ? property.PropertyType.TypeName : "List<" + property.PropertyType.TypeName + ">";
						Node(typeNode, property.Name + " : " + typeName, "Property", property);
					}
				}
				foreach (var enumDef in ns.Enums)
				{
					var enumNode = Node(nsNode, enumDef.Name, "Class", enumDef);
					foreach (var value in enumDef.Values)
					{
						// Each value node is tagged with the enum definition, since the value
						// itself is only a string.
						Node(enumNode, value, "PropertyValue", enumDef);
					}
				}
				foreach (var instance in ns.Instances)
				{
					VisitInstance(nsNode, instance);
				}
			}
			return root;
		}

		private static void VisitInstance(TreeNode parent, Instance instance)
		{
			var node = Node(parent, instance.Name + " : " + instance.TypeName, "Instance", instance);
			foreach (var assignment in instance.Properties)
			{
				// The assignment line summarises its value through Describe and is tagged with the
				// assignment; VisitNested adds the nodes beneath it.
				var valueNode = Node(node, assignment.Name + " = " + Describe(assignment.Value), "PropertyValue", assignment);
				VisitNested(valueNode, assignment.Value);
			}
		}

		private static void VisitNested(TreeNode parent, Value value)
		{
			// An instance value appears twice: as its type name on the assignment line and as a
			// full subtree beneath it.
			if (value.Instance != null) VisitInstance(parent, value.Instance);
			foreach (var item in value.Items)
			{
				// List items that are instances get full subtrees; every other item becomes a
				// single leaf tagged with the value.
				if (item.Instance != null) VisitInstance(parent, item.Instance);
				else Node(parent, Describe(item), "Ref", item);
			}
		}

		private static string Describe(Value value)
		{
			switch (value.Kind)
			{
				case ValueKind.String:
					return "\"" + value.Text + "\"";
				case ValueKind.List:
					return "[" + value.Items.Count + "]";
				case ValueKind.Instance:
					return value.Instance.TypeName;
				default:
					return value.Text;
			}
		}
	}

	/// <summary>
	/// A template group, its templates and the templates each one calls.
	/// </summary>
	public class StringTemplateModel4TreeVisitor : TreeVisitorBase
	{
		public TreeNode Visit(STGroup group)
		{
			if (group == null) return null;
			var root = new TreeNode(group.FileName);
			var groupNode = Node(root, group.Name, "STGroup", group);
			foreach (var template in group.Templates)
			{
				// The parameters are joined into a signature, e.g. "row(name, value)".
				var templateNode = Node(groupNode, template.Name + "(" + string.Join(", ", template.Parameters) + ")", "STTemplate", template);
				foreach (var call in template.Calls)
				{
					Node(templateNode, call.Name, "STTemplateRef", call);
				}
			}
			return root;
		}
	}

	/// <summary>
	/// Usings, namespaces, transformations and their steps of a control file.
	/// </summary>
	public class Trx4TreeVisitor : TreeVisitorBase
	{
		public TreeNode Visit(TransformationFile file)
		{
			if (file == null) return null;
			var root = new TreeNode(file.FileName);
			foreach (var use in file.Usings)
			{
				Node(root, "using " + use.Name, "Using", use);
			}
			foreach (var ns in file.Namespaces)
			{
				var nsNode = Node(root, ns.Name, "Namespace", ns);
				foreach (var transformation in ns.Transformations)
				{
					// Each formal parameter is shown as "Type name", e.g. "Gen(Model m, string
					// dir)".
					var parameters = string.Join(", ", transformation.FormalParams.ConvertAll(p => p.TypeName + " " + p.Name));
					var node = Node(nsNode, transformation.Name + "(" + parameters + ")", "Transformation", transformation);
					// Only entries that are a Transformation have their body walked; any other
					// kind stays a single node.
					var body = transformation as Transformation;
					if (body != null) VisitBlock(node, body.Body);
				}
			}
			return root;
		}

		private static void VisitBlock(TreeNode parent, Block block)
		{
			if (block == null) return;
			foreach (var statement in block.Statements)
			{
				VisitStatement(parent, statement);
			}
		}

		private static void VisitStatement(TreeNode parent, Statement statement)
		{
			if (statement is ForeachStatement)
			{
				var loop = (ForeachStatement)statement;
				// The loop's body statements become children of the foreach node.
				VisitBlock(Node(parent, "foreach " + loop.Name + " in " + loop.Collection.Name, "TransformationStep", loop), loop.Body);
			}
			else if (statement is IfStatement)
			{
				var branch = (IfStatement)statement;
				var node = Node(parent, "if", "TransformationStep", branch);
				VisitBlock(node, branch.Then);
				// Then-statements sit directly under the if node, while else-statements hang under
				// a separate "else" child.
				if (branch.Else != null) VisitBlock(Node(node, "else", "TransformationStep", branch.Else), branch.Else);
			}
			else if (statement is FileStatement)
			{
				var write = (FileStatement)statement;
				var node = Node(parent, "file", "FileRef", write);
				// A child naming the template is added only when the content is a call expression;
				// any other content leaves the file node with no children.
				var call = write.Content as CallExpression;
				if (call != null) Node(node, call.Name, "TemplateRef", call);
			}
			else if (statement is CallStatement)
			{
				var call = ((CallStatement)statement).Call;
				// A call named exactly Clone gets the FileRef image; every other call gets the
				// step image.
				Node(parent, call.Name + "()", call.Name == "Clone" ? "FileRef" : "TransformationStep", call);
			}
			else
			{
				// Any other statement type falls back to its Name with the ModelRef image.
				Node(parent, statement.Name, "ModelRef", statement);
			}
		}
	}
}
