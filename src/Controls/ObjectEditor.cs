/*
 * Shows a model as a read-only tree. Every instance of every namespace in an EssentialFile becomes
 * a root node, its property assignments become child nodes, and nested instances and list items
 * recurse through ValueNode. Any other kind of IModel leaves the tree empty.
 */
using System.Linq;
using System.Windows.Forms;
using Essential.Core;
using Essential.Model.EssentialLang;

namespace Essential.Editor.Controls
{
	public interface IObjectEditor
	{
		IResourceLocator ResourceLocator { get; set; }

		void EditModel(IModel model);
	}

	/// <summary>
	/// The object view of a model: its instances with their property values.
	/// </summary>
	public class ObjectEditor : UserControl, IObjectEditor
	{
		private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill };

		public ObjectEditor()
		{
			Controls.Add(_tree);
		}

		public IResourceLocator ResourceLocator { get; set; }

		public void EditModel(IModel model)
		{
			// The rebuild is bracketed by BeginUpdate and EndUpdate so the tree repaints once.
			// Clear runs before the type check, so a model that is not an EssentialFile leaves an
			// empty tree.
			_tree.BeginUpdate();
			_tree.Nodes.Clear();
			var file = model as EssentialFile;
			if (file != null)
			{
				foreach (var instance in file.Namespaces.SelectMany(n => n.Instances))
				{
					_tree.Nodes.Add(InstanceNode(instance));
				}
			}
			_tree.ExpandAll();
			_tree.EndUpdate();
		}

		private static TreeNode InstanceNode(Instance instance)
		{
			var node = new TreeNode(instance.Name + " : " + instance.TypeName) { Tag = instance };
			foreach (var assignment in instance.Properties)
			{
				node.Nodes.Add(ValueNode(assignment.Name + " = ", assignment.Value));
			}
			return node;
		}

		private static TreeNode ValueNode(string label, Value value)
		{
			switch (value.Kind)
			{
				case ValueKind.Instance:
					// A nested instance keeps its own child nodes and only gets the label
					// prefixed, e.g. "owner = " + "Bob : Person".
					var nested = InstanceNode(value.Instance);
					nested.Text = label + nested.Text;
					return nested;
				case ValueKind.List:
					// The header shows the item count, e.g. "tags = [3]". Each item is given an
					// empty label.
					var list = new TreeNode(label + "[" + value.Items.Count + "]") { Tag = value };
					foreach (var item in value.Items)
					{
						list.Nodes.Add(ValueNode(string.Empty, item));
					}
					return list;
				case ValueKind.String:
					// Only strings are quoted; every other kind shows its Text unchanged.
					return new TreeNode(label + "\"" + value.Text + "\"") { Tag = value };
				default:
					return new TreeNode(label + value.Text) { Tag = value };
			}
		}
	}
}
