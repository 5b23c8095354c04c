using System.Collections.Generic;
using System.Windows.Forms;

namespace Essential.Editor.Controls
{
	/// <summary>
	/// Two trees, one shown: new nodes are staged in UpdatableNodes and SwapTree shows them in the
	/// hidden tree, so the shown one never flickers while it is rebuilt.
	/// </summary>
	public class DoubleTreeView : UserControl
	{
		private readonly TreeView _first = new TreeView();
		private readonly TreeView _second = new TreeView();
		private TreeView _shown;

		public event TreeNodeMouseClickEventHandler NodeMouseDoubleClick;

		/// <summary>
		/// Raised before the context menu opens, with the node under the mouse selected.
		/// </summary>
		public event TreeNodeMouseClickEventHandler ShowingContextMenu;

		public DoubleTreeView()
		{
			UpdatableNodes = new List<TreeNode>();
			foreach (var tree in new[] { _first, _second })
			{
				tree.Dock = DockStyle.Fill;
				tree.HideSelection = false;
				tree.NodeMouseDoubleClick += (sender, e) => OnNodeMouseDobleClick(e);
				tree.NodeMouseClick += (sender, e) =>
				{
					if (e.Button == MouseButtons.Right) ((TreeView)sender).SelectedNode = e.Node;
				};
				Controls.Add(tree);
			}
			_second.Visible = false;
			_shown = _first;
		}

		public TreeNodeCollection Nodes
		{
			get { return _shown.Nodes; }
		}

		public List<TreeNode> UpdatableNodes { get; private set; }

		public TreeNode CurrentSelectedNode
		{
			get { return _shown.SelectedNode; }
		}

		public bool FullRowSelect
		{
			get { return _first.FullRowSelect; }
			set { _first.FullRowSelect = _second.FullRowSelect = value; }
		}

		public ImageList ImageList
		{
			get { return _first.ImageList; }
			set { _first.ImageList = _second.ImageList = value; }
		}

		/// <summary>
		/// Moves the staged nodes into the hidden tree and shows it.
		/// </summary>
		public void SwapTree()
		{
			var hidden = _shown == _first ? _second : _first;
			hidden.BeginUpdate();
			hidden.Nodes.Clear();
			foreach (var node in UpdatableNodes)
			{
				if (node.TreeView != null || node.Parent != null) node.Remove();
				hidden.Nodes.Add(node);
			}
			hidden.EndUpdate();
			UpdatableNodes.Clear();
			hidden.Visible = true;
			_shown.Visible = false;
			_shown = hidden;
		}

		protected virtual void OnNodeMouseDobleClick(TreeNodeMouseClickEventArgs e)
		{
			if (NodeMouseDoubleClick != null) NodeMouseDoubleClick(this, e);
		}

		protected override void OnContextMenuStripChanged(System.EventArgs e)
		{
			base.OnContextMenuStripChanged(e);
			_first.ContextMenuStrip = _second.ContextMenuStrip = ContextMenuStrip;
			if (ContextMenuStrip != null)
			{
				ContextMenuStrip.Opening -= ContextMenuOpening;
				ContextMenuStrip.Opening += ContextMenuOpening;
			}
		}

		private void ContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			var point = _shown.PointToClient(Cursor.Position);
			var node = _shown.GetNodeAt(point);
			if (node != null) _shown.SelectedNode = node;
			if (ShowingContextMenu != null)
			{
				ShowingContextMenu(this, new TreeNodeMouseClickEventArgs(_shown.SelectedNode, MouseButtons.Right, 1, point.X, point.Y));
			}
		}
	}
}
