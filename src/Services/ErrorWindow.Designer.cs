using System.Collections.Generic;
using System.Windows.Forms;

using Essential.Core.Services;

namespace Essential.Editor.Services
{
    partial class ErrorWindow
    {
        /// <summary>
        /// Designer variable used to keep track of non-visual components.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView lvErrors;
        private System.Windows.Forms.ColumnHeader colCategory;
        private System.Windows.Forms.ColumnHeader colDescription;
        private ColumnHeader colFile;
        private System.Windows.Forms.ImageList ErrorImageList;
        private ColumnHeader colLine;
        private ColumnHeader colColumn;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorWindow));
            this.lvErrors = new System.Windows.Forms.ListView();
            this.colCategory = new System.Windows.Forms.ColumnHeader();
            this.colDescription = new System.Windows.Forms.ColumnHeader();
            this.colFile = new System.Windows.Forms.ColumnHeader();
            this.colLine = new System.Windows.Forms.ColumnHeader();
            this.colColumn = new System.Windows.Forms.ColumnHeader();
            this.ErrorImageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // lvErrors
            // 
            this.lvErrors.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colCategory,
            this.colDescription,
            this.colFile,
            this.colLine,
            this.colColumn});
            this.lvErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvErrors.FullRowSelect = true;
            this.lvErrors.Location = new System.Drawing.Point(0, 0);
            this.lvErrors.Name = "lvErrors";
            this.lvErrors.Size = new System.Drawing.Size(838, 181);
            this.lvErrors.SmallImageList = this.ErrorImageList;
            this.lvErrors.TabIndex = 1;
            this.lvErrors.UseCompatibleStateImageBehavior = false;
            this.lvErrors.View = System.Windows.Forms.View.Details;
            this.lvErrors.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvErrors_MouseDoubleClick);
            // 
            // colCategory
            // 
            this.colCategory.Text = "Category";
            this.colCategory.Width = 65;
            // 
            // colDescription
            // 
            this.colDescription.Text = "Description";
            this.colDescription.Width = 335;
            // 
            // colFile
            // 
            this.colFile.Text = "File";
            this.colFile.Width = 112;
            // 
            // colLine
            // 
            this.colLine.Text = "Line";
            this.colLine.Width = 46;
            // 
            // colColumn
            // 
            this.colColumn.Text = "Column";
            // 
            // ErrorImageList
            // 
            this.ErrorImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ErrorImageList.ImageStream")));
            this.ErrorImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.ErrorImageList.Images.SetKeyName(0, "Error");
            this.ErrorImageList.Images.SetKeyName(1, "Warning");
            this.ErrorImageList.Images.SetKeyName(2, "Info");
            this.ErrorImageList.Images.SetKeyName(3, "OutputTab.png");
            this.ErrorImageList.Images.SetKeyName(4, "ErrorTab.png");
            // 
            // ErrorWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(838, 181);
            this.Controls.Add(this.lvErrors);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ErrorWindow";
            this.Text = "Errors";
            this.ResumeLayout(false);
        }
    }
}
