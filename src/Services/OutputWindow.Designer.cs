namespace Essential.Editor.Services
{
	partial class OutputWindow
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components;

		System.Windows.Forms.TextBox txtOutput;
		System.Windows.Forms.ToolStrip toolStrip1;
		System.Windows.Forms.ToolStripLabel toolStripLabel1;
		System.Windows.Forms.ToolStripComboBox tscboBuffers;
		System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		System.Windows.Forms.ToolStripButton tsClearAll;
		System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		System.Windows.Forms.ToolStripButton tsToggleWordWrap;
		
		/// <summary>
		/// Disposes resources used by the control.
		/// </summary>
		/// <param name="disposing">
		/// true if managed resources should be disposed; otherwise, false.
		/// </param>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OutputWindow));
            this.txtOutput = new System.Windows.Forms.TextBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.tscboBuffers = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsClearAll = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsToggleWordWrap = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtOutput
            // 
            this.txtOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtOutput.Font = new System.Drawing.Font("Consolas", 9F);
            this.txtOutput.Location = new System.Drawing.Point(0, 25);
            this.txtOutput.Multiline = true;
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtOutput.Size = new System.Drawing.Size(617, 295);
            this.txtOutput.TabIndex = 1;
            this.txtOutput.WordWrap = false;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.tscboBuffers,
            this.toolStripSeparator1,
            this.tsClearAll,
            this.toolStripSeparator2,
            this.tsToggleWordWrap});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(617, 25);
            this.toolStrip1.TabIndex = 3;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(97, 22);
            this.toolStripLabel1.Text = "Show output from:";
            // 
            // tscboBuffers
            // 
            this.tscboBuffers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tscboBuffers.Name = "tscboBuffers";
            this.tscboBuffers.Size = new System.Drawing.Size(200, 25);
            this.tscboBuffers.SelectedIndexChanged += new System.EventHandler(this.TscboBuffersSelectedIndexChanged);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsClearAll
            // 
            this.tsClearAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsClearAll.Image = ((System.Drawing.Image)(resources.GetObject("tsClearAll.Image")));
            this.tsClearAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsClearAll.Name = "tsClearAll";
            this.tsClearAll.Size = new System.Drawing.Size(23, 22);
            this.tsClearAll.Text = "Clear All";
            this.tsClearAll.Click += new System.EventHandler(this.TsClearAllClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // tsToggleWordWrap
            // 
            this.tsToggleWordWrap.CheckOnClick = true;
            this.tsToggleWordWrap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsToggleWordWrap.Image = ((System.Drawing.Image)(resources.GetObject("tsToggleWordWrap.Image")));
            this.tsToggleWordWrap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsToggleWordWrap.Name = "tsToggleWordWrap";
            this.tsToggleWordWrap.Size = new System.Drawing.Size(23, 22);
            this.tsToggleWordWrap.Text = "Toggle Word Wrap";
            this.tsToggleWordWrap.Click += new System.EventHandler(this.TsToggleWordWrapClick);
            // 
            // OutputWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(617, 320);
            this.Controls.Add(this.txtOutput);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "OutputWindow";
            this.Text = "Output";
            this.Load += new System.EventHandler(this.OutputWindowLoad);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
	}
}
