using System;
using System.Windows.Forms;

namespace Essential.Editor.Services
{
    partial class DocumentWindow
    {
        /// <summary>
        /// Designer variable used to keep track of non-visual components.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ImageList CodeCompletionImageList;
        private System.Windows.Forms.ToolStripMenuItem tsmClose;
        private System.Windows.Forms.ToolStripMenuItem tsmCloseAllButThis;
        private System.Windows.Forms.ToolStripMenuItem tsmCloseAll;
        private System.Windows.Forms.ContextMenuStrip ctxmnuTabCaption;
        private System.Windows.Forms.TabControl tabEditor;
        private System.Windows.Forms.TabPage tabTextView;
        private System.Windows.Forms.TabPage tabObjectView;
        private Essential.Editor.Controls.ObjectEditor objectEditor;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentWindow));
            this.CodeCompletionImageList = new System.Windows.Forms.ImageList(this.components);
            this.tsmClose = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCloseAllButThis = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCloseAll = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxmnuTabCaption = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tabEditor = new System.Windows.Forms.TabControl();
            this.tabTextView = new System.Windows.Forms.TabPage();
            this.tabObjectView = new System.Windows.Forms.TabPage();
            this.objectEditor = new Essential.Editor.Controls.ObjectEditor();
            this.ctxmnuTabCaption.SuspendLayout();
            this.tabEditor.SuspendLayout();
            this.tabObjectView.SuspendLayout();
            this.SuspendLayout();
            // 
            // CodeCompletionImageList
            // 
            this.CodeCompletionImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("CodeCompletionImageList.ImageStream")));
            this.CodeCompletionImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.CodeCompletionImageList.Images.SetKeyName(0, "Ref16.png");
            this.CodeCompletionImageList.Images.SetKeyName(1, "NameSpace16.png");
            this.CodeCompletionImageList.Images.SetKeyName(2, "Class16.png");
            this.CodeCompletionImageList.Images.SetKeyName(3, "Essence16.png");
            this.CodeCompletionImageList.Images.SetKeyName(4, "keyword16.png");
            this.CodeCompletionImageList.Images.SetKeyName(5, "Enum16.png");
            this.CodeCompletionImageList.Images.SetKeyName(6, "fileimport.png");
            this.CodeCompletionImageList.Images.SetKeyName(7, "Instance16.png");
            this.CodeCompletionImageList.Images.SetKeyName(8, "Method16.png");
            this.CodeCompletionImageList.Images.SetKeyName(9, "Property16.png");
            this.CodeCompletionImageList.Images.SetKeyName(10, "PropertyValue16.png");
            this.CodeCompletionImageList.Images.SetKeyName(11, "Control.png");
            this.CodeCompletionImageList.Images.SetKeyName(12, "STTemplate.png");
            this.CodeCompletionImageList.Images.SetKeyName(13, "STTemplateRef.png");
            // 
            // tsmClose
            // 
            this.tsmClose.Image = global::Essential.Editor.Properties.Resources.close2;
            this.tsmClose.Name = "tsmClose";
            this.tsmClose.Size = new System.Drawing.Size(167, 22);
            this.tsmClose.Text = "&Close";
            this.tsmClose.Click += new System.EventHandler(this.TsmCloseClick);
            // 
            // tsmCloseAllButThis
            // 
            this.tsmCloseAllButThis.Name = "tsmCloseAllButThis";
            this.tsmCloseAllButThis.Size = new System.Drawing.Size(167, 22);
            this.tsmCloseAllButThis.Text = "Close all but &this";
            this.tsmCloseAllButThis.Click += new System.EventHandler(this.TsmCloseAllButThisClick);
            // 
            // tsmCloseAll
            // 
            this.tsmCloseAll.Name = "tsmCloseAll";
            this.tsmCloseAll.Size = new System.Drawing.Size(167, 22);
            this.tsmCloseAll.Text = "Close &all";
            this.tsmCloseAll.Click += new System.EventHandler(this.TsmCloseAllClick);
            // 
            // ctxmnuTabCaption
            // 
            this.ctxmnuTabCaption.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ctxmnuTabCaption.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmClose,
            this.tsmCloseAllButThis,
            this.tsmCloseAll});
            this.ctxmnuTabCaption.Name = "ctxmnuTabCaption";
            this.ctxmnuTabCaption.Size = new System.Drawing.Size(168, 70);
            // 
            // tabEditor
            // 
            this.tabEditor.Alignment = System.Windows.Forms.TabAlignment.Bottom;
            this.tabEditor.Controls.Add(this.tabTextView);
            this.tabEditor.Controls.Add(this.tabObjectView);
            this.tabEditor.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabEditor.Location = new System.Drawing.Point(25, 29);
            this.tabEditor.Multiline = true;
            this.tabEditor.Name = "tabEditor";
            this.tabEditor.SelectedIndex = 0;
            this.tabEditor.Size = new System.Drawing.Size(371, 416);
            this.tabEditor.TabIndex = 1;
            this.tabEditor.Visible = false;
            this.tabEditor.SelectedIndexChanged += new System.EventHandler(this.TabEditorSelectedIndexChanged);
            // 
            // tabTextView
            // 
            this.tabTextView.Location = new System.Drawing.Point(4, 4);
            this.tabTextView.Name = "tabTextView";
            this.tabTextView.Padding = new System.Windows.Forms.Padding(3);
            this.tabTextView.Size = new System.Drawing.Size(363, 389);
            this.tabTextView.TabIndex = 0;
            this.tabTextView.Text = "Text view";
            this.tabTextView.UseVisualStyleBackColor = true;
            // 
            // tabObjectView
            // 
            this.tabObjectView.Controls.Add(this.objectEditor);
            this.tabObjectView.Location = new System.Drawing.Point(4, 4);
            this.tabObjectView.Name = "tabObjectView";
            this.tabObjectView.Padding = new System.Windows.Forms.Padding(3);
            this.tabObjectView.Size = new System.Drawing.Size(363, 389);
            this.tabObjectView.TabIndex = 1;
            this.tabObjectView.Text = "Object view";
            this.tabObjectView.UseVisualStyleBackColor = true;
            // 
            // objectEditor
            // 
            this.objectEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.objectEditor.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.objectEditor.Location = new System.Drawing.Point(3, 3);
            this.objectEditor.Name = "objectEditor";
            this.objectEditor.ResourceLocator = null;
            this.objectEditor.Size = new System.Drawing.Size(357, 383);
            this.objectEditor.TabIndex = 2;
            // 
            // DocumentWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(444, 478);
            this.Controls.Add(this.tabEditor);
            this.DockAreas = ((WeifenLuo.WinFormsUI.Docking.DockAreas)((WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.Document)));
            this.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "DocumentWindow";
            this.TabPageContextMenuStrip = this.ctxmnuTabCaption;
            this.Text = "Document";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DocumentWindowFormClosed);
            this.ctxmnuTabCaption.ResumeLayout(false);
            this.tabEditor.ResumeLayout(false);
            this.tabObjectView.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
