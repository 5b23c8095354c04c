/*
 * Shows an outline of a parsed model in a tree control, picking a tree visitor by the kind of file
 * and handing the built tree to the UI thread to replace what is shown. Double-clicking a node
 * sends the model element stored in its Tag to the global edit surface.
 */
namespace Essential.Editor.Services
{
	using System.Drawing;
    using System.Windows.Forms;

	using Core;
    using Core.Services;
	using Controls;
    using Essential.Editor.TreeVisitors;
    using Essential.Model.EssentialLang;
    using Essential.Model.StringTemplate;
    using Essential.Model.Trx;
    using Essential.Runtime;

    public class ModelExplorerService : DoubleTreeView, IModelExplorerService
	{
		public ModelExplorerService()
		{
			InitializeComponent();
		}

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ModelExplorerService
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.DoubleBuffered = true;
            this.Name = "ModelExplorerService";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Builds the tree on the calling thread and only posts the display change, so it can be
        /// called from any thread once the control's handle exists, which BeginInvoke requires.
        /// </summary>
        public void Update(string fileName, IModel model)
		{
            TreeNode root = null;

            if (model != null)
            {
                // Metamodel and model files share one visitor.
                if (Utils.IsEssentialMetamodeFile(fileName) || Utils.IsEssentialModelFile(fileName))
                {
                    EssentialModel4TreeVisitor visitor = new EssentialModel4TreeVisitor();
                    root = visitor.Visit(model as EssentialFile);
                }
                else if (Utils.IsTemplateFile(fileName))
                {
                    StringTemplateModel4TreeVisitor visitor = new StringTemplateModel4TreeVisitor();                    
                    root = visitor.Visit(model as STGroup);
                }
                else if (Utils.IsControlFile(fileName))
                {
                    Trx4TreeVisitor visitor = new Trx4TreeVisitor();                    
                    root = visitor.Visit(model as TransformationFile);
                }
                else
                {
                    // An unrecognised file kind, like a null model, leaves root null, and the
                    // current tree then stays on screen.
                    root = null;
                }
            }
                        
            BeginInvoke(new DelegateUpdateTree(UpdateTreeView), root);
		}

        private delegate void DelegateUpdateTree(TreeNode root);

        private void UpdateTreeView(TreeNode root)
        {
            if (root == null)
            {
                return; 
            }

            //At the moment the UpdateTreeView is called we are safe
            //since this action was invoked, so there is not any another
            //thread modifying the treeview 
            if (root.Nodes.Count > 0)
            {   
                //We maintain our thread safe code just in case we change
                //this method for other type of use
                lock (this)
                {
                    // Only the root's children are shown, not the root, and SwapTree runs only
                    // after the list holds the full new set.
                    UpdatableNodes.Clear();

                    foreach (TreeNode childNode in root.Nodes)
                    {
                        UpdatableNodes.Add(childNode);
                    }
                    SwapTree();
                }
            }
        }

        protected override void OnNodeMouseDobleClick(TreeNodeMouseClickEventArgs e)
        {
            TreeNode node = e.Node;

            if (node != null)
            {
                // If the Tag is not an IModelElement, the as cast passes null on.
                JumpToLocation(node.Tag as IModelElement);
            }
        }

        private static void JumpToLocation(IModelElement modelElement)
        {
            var editSurface = Globals.Instance.EditSurfaceService;
            // With no edit surface registered, the double-click does nothing.
            if (editSurface != null)
            {
                editSurface.JumpToLocation(modelElement);
            }
        }
    }
}
