/*
 * Builds a tool window filled by one docked control with an image list loaded from resources, and
 * exposes that control.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Essential.Editor.Services
{
	public class ModelExplorerWindow : ToolWindow
	{
		private System.ComponentModel.IContainer components = null;

		private ModelExplorerService modelExplorerService;
		private System.Windows.Forms.ImageList TreeImageList;

		public ModelExplorerWindow()
		{
			InitializeComponent();
			// Must follow InitializeComponent, which sets this to false.
			modelExplorerService.FullRowSelect = true;
		}

		public ModelExplorerService ModelExplorerService { get { return modelExplorerService; } }

		protected override void Dispose(bool disposing)
		{
			// The container owns the image list, so disposing it frees the icons.
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModelExplorerWindow));
			this.modelExplorerService = new ModelExplorerService();
			this.TreeImageList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// modelExplorerService
			// 
			this.modelExplorerService.Dock = System.Windows.Forms.DockStyle.Fill;
			this.modelExplorerService.FullRowSelect = false;
			this.modelExplorerService.ImageList = this.TreeImageList;
			this.modelExplorerService.Location = new System.Drawing.Point(0, 0);
			this.modelExplorerService.Name = "modelExplorerService";
			this.modelExplorerService.Size = new System.Drawing.Size(323, 348);
			this.modelExplorerService.TabIndex = 0;
			// 
			// TreeImageList
			// 
			this.TreeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("TreeImageList.ImageStream")));
			this.TreeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.TreeImageList.Images.SetKeyName(0, "Class");
			this.TreeImageList.Images.SetKeyName(1, "File");
			this.TreeImageList.Images.SetKeyName(2, "Folder");
			this.TreeImageList.Images.SetKeyName(3, "Instance");
            this.TreeImageList.Images.SetKeyName(4, "Method");
            this.TreeImageList.Images.SetKeyName(5, "Namespace");
            this.TreeImageList.Images.SetKeyName(6, "Property");
            this.TreeImageList.Images.SetKeyName(7, "PropertyValue");
			this.TreeImageList.Images.SetKeyName(8, "Ref");
            this.TreeImageList.Images.SetKeyName(9, "Play");
            this.TreeImageList.Images.SetKeyName(10, "Save");
            this.TreeImageList.Images.SetKeyName(11, "SaveAll");
            this.TreeImageList.Images.SetKeyName(12, "Build");
			this.TreeImageList.Images.SetKeyName(13, "Open");
			this.TreeImageList.Images.SetKeyName(14, "essprj");
			this.TreeImageList.Images.SetKeyName(15, "Instance");
			this.TreeImageList.Images.SetKeyName(16, "meta");
			this.TreeImageList.Images.SetKeyName(17, "ess");
			this.TreeImageList.Images.SetKeyName(18, "STGroup");
			this.TreeImageList.Images.SetKeyName(19, "STTemplate");
			this.TreeImageList.Images.SetKeyName(20, "STTemplateRef");
			this.TreeImageList.Images.SetKeyName(21, "Using");
			this.TreeImageList.Images.SetKeyName(22, "Validation");
			this.TreeImageList.Images.SetKeyName(23, "Control");
			this.TreeImageList.Images.SetKeyName(24, "Transformation");
            this.TreeImageList.Images.SetKeyName(25, "TransformationStep");
			this.TreeImageList.Images.SetKeyName(26, "TemplateRef");
			this.TreeImageList.Images.SetKeyName(27, "ModelRef");
			this.TreeImageList.Images.SetKeyName(28, "FileRef");
			// 
			// ModelExplorerWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(323, 348);
			this.Controls.Add(this.modelExplorerService);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ModelExplorerWindow";
			this.Text = "Model Explorer";
			this.ResumeLayout(false);

		}
	}
}
