/*
 * Shows the current project as a tree inside a docked tool window and runs file-level commands
 * from its context menu. On right-click, ProjectTvShowingContextMenu decides which menu items are
 * visible from the selected node's Tag: a File (checked by extension), the "OUTPUT" marker string,
 * or an EssentialProject. Each menu click then reads the selected node again and hands the work to
 * IProjectManagerService, to the transformation or generator objects it returns, or to the file
 * system. The open, delete, transformation and generator commands return early when ProjectService
 * is null, while the output-directory commands read Globals.Instance.CurrentProject directly.
 */
using Essential.Core.Services;
using Essential.Editor.Controls;
using Essential.Editor.Properties;
using Essential.Editor.Util;
using Essential.Model.Project;
using Essential.Runtime;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Essential.Core;
using File = Essential.Model.Project.File;

namespace Essential.Editor.Services
{
    public class ProjectExplorerWindow : ToolWindow
    {
        /// <summary>
        /// Owns the context menu and the image list created in InitializeComponent; Dispose
        /// releases them through this container.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Node Tags carry the meaning the menu logic relies on: a File, an EssentialProject, or
        /// the string "OUTPUT". This class only reads nodes and adds none itself.
        /// </summary>
        private DoubleTreeView projectTV = null;
        private ContextMenuStrip ctxmnuProjectTree;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ImageList TreeImageList;
        private ToolStripMenuItem tsApplyTransformation;
        private ToolStripSeparator tsSeparator1;
        private ToolStripMenuItem tsGenerateStructures;
        private ToolStripMenuItem tsGenerateAsXML;
        private ToolStripMenuItem tsProjectProperties;
        private ToolStripMenuItem tsExploreOutputDirectory;
        private ToolStripMenuItem tsClearAllOutput;
        private ToolStripMenuItem tsAddExistingFile;

        /// <summary>
        /// Stays null after the parameterless constructor until it is assigned.
        /// </summary>
        public IProjectManagerService ProjectService { get; set; }

        public IOutputService Log { get; set; }

        public ProjectExplorerWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so the designer controls exist before the services are stored.
        /// </summary>
        public ProjectExplorerWindow(IProjectManagerService projectService, IOutputService outputService)
            : this()
        {
            ProjectService = projectService;
            Log = outputService;
        }

        public DoubleTreeView ProjectTV
        {
            get
            {
                return projectTV;
            }
        }

        private void OpenToolStripMenuItemClick(object sender, EventArgs e)
        {
            TreeNode selectedNode = LocateSelectedNode();
            LocateFileInNodeAndOpenFile(selectedNode);
        }

        /// <summary>
        /// The using block disposes the WaitingCursor whether ApplyTransformationCommand returns
        /// normally or throws.
        /// </summary>
        private void TsApplyTransformationClick(object sender, EventArgs e)
        {
            using (WaitingCursor c = new WaitingCursor(this))
            {
                ApplyTransformationCommand();
            }
        }
    

        private void TsGenerateStructuresClick(object sender, EventArgs e)
        {
            GenerateStructuresCommand();
        }

        private void TsGenerateAsXmlClick(object sender, EventArgs e)
        {
            GenerateModelAsXmlCommand();            
        }

        private void DeleteToolStripMenuItemClick(object sender, EventArgs e)
        {
            DeleteFileCommand();
        }

        private void TsProjectPropertiesClick(object sender, EventArgs e)
        {
            ShowProjectPropertiesCommand();
        }

        private void TsExploreOutputDirectoryClick(object sender, EventArgs e)
        {
            ExploreOutputDirectoryCommand();
        }

        private void TsClearAllOutputClick(object sender, EventArgs e)
        {
            ClearAllOutputCommand();
        }

        private void TsAddExistingFileClick(object sender, EventArgs e)
        {
            AddExistingFileToProjectCommand();
        }


        private void ProjectTvNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            LocateFileInNodeAndOpenFile(e.Node);
        }

        /// <summary>
        /// Returns null when nothing is selected; callers check for that before reading Tag.
        /// </summary>
        private TreeNode LocateSelectedNode()
        {
            return projectTV.CurrentSelectedNode;
        }

        /// <summary>
        /// Only nodes tagged with a File open an editor; folder, project and output nodes, or nodes
        /// with no tag, are ignored.
        /// </summary>
        private void LocateFileInNodeAndOpenFile(TreeNode node)
        {
            if (ProjectService == null)
                return;

            if (node != null && node.Tag != null)
            {
                File file = node.Tag as File;
                if (file != null)
                {
                    ProjectService.OpenFile(file.Path);
                    return ;
                }
            }
        }

        /// <summary>
        /// Runs before the menu appears and sets every item's visibility on each call, so no state
        /// carries over from an earlier right-click. For example, a node whose File path is
        /// "Model.ESS" matches ".ess" (case ignored) and shows Generate as XML, Edit and Delete.
        /// </summary>
        private void ProjectTvShowingContextMenu(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeNode targetNode = projectTV.CurrentSelectedNode;

            if (targetNode != null && targetNode.Tag != null && targetNode.Tag is File)
            {
                File file = targetNode.Tag as File;
                // Only one of these can be true, since a path has a single ending; the separator
                // is shown only for transformation files.
                bool isTransformation = file.Path.EndsWith(".ctl", StringComparison.OrdinalIgnoreCase);
                bool isStructureFolder = file.Path.EndsWith(".meta", StringComparison.OrdinalIgnoreCase);
                bool isModelFile = file.Path.EndsWith(".ess", StringComparison.OrdinalIgnoreCase);

                tsApplyTransformation.Visible = isTransformation;
                tsGenerateStructures.Visible = isStructureFolder;
                tsGenerateAsXML.Visible = isModelFile;
                tsSeparator1.Visible = isTransformation;

                openToolStripMenuItem.Visible = true;
                deleteToolStripMenuItem.Visible = true;
                tsProjectProperties.Visible = false;
                tsExploreOutputDirectory.Visible = false;
                tsClearAllOutput.Visible = false;
                tsAddExistingFile.Visible = false;
            }
            else
            {
                // Non-file nodes start with everything hidden. The Output marker then turns on
                // Explore and Clear all, and the project-node check below adds Properties and Add
                // existing file.
                tsApplyTransformation.Visible = false;
                tsGenerateAsXML.Visible = false;
                tsGenerateStructures.Visible = false;
                tsSeparator1.Visible = false;

                openToolStripMenuItem.Visible = false;
                deleteToolStripMenuItem.Visible = false;
                tsProjectProperties.Visible = false;
                tsExploreOutputDirectory.Visible = false;
                tsClearAllOutput.Visible = false;
                tsAddExistingFile.Visible = false;

                // specific menu for 'Output' project node
                if (targetNode != null && targetNode.Tag as string == "OUTPUT")
                {
                    tsExploreOutputDirectory.Visible = true;
                    tsClearAllOutput.Visible = true;
                }
            }

            // specific menu for 'Project' project node
            if (targetNode != null && targetNode.Tag is EssentialProject)
            {
                tsProjectProperties.Visible = true;
                tsAddExistingFile.Visible = true;
            }
        }

        /// <summary>
        /// Does nothing unless a service exists and the selected node carries a File; the path is
        /// passed on to the service's DeleteFile.
        /// </summary>
        private void DeleteFileCommand()
        {
            if (ProjectService != null)
            {
                TreeNode selectedNode = LocateSelectedNode();
                if (selectedNode != null)
                {
                    File file = selectedNode.Tag as File;
                    if (file != null)
                    {
                        ProjectService.DeleteFile(file.Path, true);
                    }
                }
            }
        }
    
        /// <summary>
        /// Resolves a transformation context for the selected file, reports its errors if it is
        /// invalid, and otherwise clears the template cache and executes it.
        /// </summary>
        private void ApplyTransformationCommand()
        {
            try
            {
                if (ProjectService != null)
                {
                    // Ensure output window is visible and active
                    TreeNode selectedNode = this.LocateSelectedNode();

                    File file = selectedNode.Tag as File;
                    if (file == null)
                        return;
                    
                    // Showing the Generation output first means the invalid-transformation message
                    // and ReportErrors output land in a visible window.
                    ProjectService.ShowOutputWindow("Generation");

                    ITransformationContext context = ProjectService.GetTransformationContext(file.Path) ;
                    if (context == null)
                    {
                        Log.WriteLine(EOutputMessageSource.Generation,
                                    "{0} is not a valid transformation. Execution aborted!", file.Path);
                        return;
                    }

                    if (!context.IsValid)
                    {
                        context.ReportErrors();
                        return;
                    }

                    // Clearing here means each execution starts without templates cached by a
                    // previous run.
                    TemplateHelper.ClearCache();
                    context.Execute();
                }
            }
            catch (Runtime.TransformationInterpreter.TrxRuntimeException)
            {
                // Nothing to do: global exception handler shows error dialog.
            }
            catch (Exception ex)
            {
                // The exception is recorded and then rethrown unchanged, with its stack trace
                // kept, for handlers further up.
                Logger.Log(ex);
                throw;
            }
        }


        /// <summary>
        /// The string key selects which generator the project service builds for the file;
        /// GenerateModelAsXmlCommand uses the same path with another key.
        /// </summary>
        private void GenerateStructuresCommand()
        {
            ExecuteGenerator("Structures");
        }

        private void GenerateModelAsXmlCommand()
        {
            ExecuteGenerator("Model2Xml");
        }

        /// <summary>
        /// Follows the same order as ApplyTransformationCommand: show output, obtain the object,
        /// validate, execute. A null generator ends the command silently, without any message.
        /// </summary>
        private void ExecuteGenerator(string generatorKey)
        {
            if (ProjectService != null)
            {
                // Ensure output window is visible and active
                TreeNode selectedNode = this.LocateSelectedNode();

                File file = selectedNode.Tag as File;
                if (file == null)
                    return;
                ProjectService.ShowOutputWindow("Generation");

                IGenerator generator = ProjectService.GetGenerator(file.Path, generatorKey);
                if (generator == null)
                    return;
                if (!generator.AreSettingsValid)
                {
                    generator.ReportErrors();
                    return;
                }

                generator.Execute();
            }
        }

        private void ShowProjectPropertiesCommand()
        {
            ProjectService.ShowProjectProperties();
        }

        /// <summary>
        /// The path is wrapped in quotes so that folders with spaces reach Explorer as a single
        /// argument.
        /// </summary>
        static private void ExploreOutputDirectoryCommand()
        {
            string outputDir = GetOutputDirectory();

            Process.Start("explorer", "\"" + outputDir + "\"");
        }

        /// <summary>
        /// A rooted setting is used unchanged; otherwise it is joined to the model folder and
        /// normalised. For example, with model folder C:\m, "out" gives C:\m\out, "..\gen" gives
        /// C:\gen, and a missing setting becomes "" and resolves to C:\m itself.
        /// </summary>
        static private string GetOutputDirectory()
        {
            string modelDir = Globals.Instance.CurrentProject.LoadFromDirectory;
            EssentialProject project = Globals.Instance.CurrentProject;
            string pPath = project.ReadProperty(EWellKnownProperties.OutputDirectory);
            if (pPath == null)
            {
                pPath = string.Empty;
            }

            string outPath;
            if (Path.IsPathRooted(pPath))
            {
                outPath = pPath;
            }
            else
            {
                // DirectoryInfo.FullName collapses ".." segments without touching the disk, so the
                // folder need not exist yet.
                outPath = (new DirectoryInfo(Path.Combine(modelDir, pPath))).FullName;
            }
            return outPath;
        }

        private void ClearAllOutputCommand()
        {
            string outputDir = GetOutputDirectory();

            // The guard compares full paths without a trailing separator and ignores case, so any
            // spelling of the model folder stops it. A relative setting is turned into a full path
            // by GetOutputDirectory; an empty setting resolves to the model folder itself, which
            // this check catches.
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            if (string.Equals(Path.GetFullPath(outputDir).TrimEnd(separators),
                Path.GetFullPath(Globals.Instance.CurrentProject.LoadFromDirectory).TrimEnd(separators), StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Output path and model path are the same:\n\n {0}\n\nTherefore, for your own safety,\n'Clear All' command disabled till properly configuration.",
                        outputDir),
                    "Not so fast boy/girl!",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1);
                return;               
            }

            // Button2 makes Cancel the default choice, so pressing Enter does not delete anything.
            DialogResult question = MessageBox.Show(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "Sure to recursively remove all files in directory \n {0} ?",
                    outputDir),
                "Delete all",
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button2
                );

            if (DialogResult.OK == question)
            {
                DirectoryInfo outputInfo = new DirectoryInfo(outputDir);
                // Switching the active source puts the user log in front before the deletion is
                // reported.
                Log.ActiveSource = EOutputMessageSource.UserLog;
                Log.WriteLine(EOutputMessageSource.UserLog, "Deleting directory: {0}", outputDir);
                try
                {
                    // Top-level files are deleted first, then each subfolder recursively; the
                    // output folder itself is kept. If the folder does not exist, GetFiles throws
                    // and the catch below logs the error.
                    foreach (FileInfo file in outputInfo.GetFiles())
                        file.Delete();
                    foreach (DirectoryInfo subDirectory in outputInfo.GetDirectories())
                        subDirectory.Delete(true);
                }
                catch (Exception ex)
                {
                    Log.ActiveSource = EOutputMessageSource.UserLog;
                    Log.WriteLine(EOutputMessageSource.UserLog, ex.ToString());
                    // Nothing to do
                }
            }
        }

        private void AddExistingFileToProjectCommand()
        {
            ProjectService.AddFileToProject();
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released when disposing is true; the base class still
            // runs in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region CODIGO DO DESIGNER
        /// <summary>
        /// The order of the AddRange array below sets the order of the menu, with tsSeparator1
        /// between the generation and output items and Edit, Add and Delete. Each Click handler
        /// wired here only forwards to a Command method.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectExplorerWindow));
            this.projectTV = new Essential.Editor.Controls.DoubleTreeView();
            this.ctxmnuProjectTree = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsGenerateStructures = new System.Windows.Forms.ToolStripMenuItem();
            this.tsGenerateAsXML = new System.Windows.Forms.ToolStripMenuItem();
            this.tsApplyTransformation = new System.Windows.Forms.ToolStripMenuItem();
            this.tsExploreOutputDirectory = new System.Windows.Forms.ToolStripMenuItem();
            this.tsClearAllOutput = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsProjectProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.TreeImageList = new System.Windows.Forms.ImageList(this.components);
            this.tsAddExistingFile = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxmnuProjectTree.SuspendLayout();
            this.SuspendLayout();
            // 
            // projectTV
            // 
            this.projectTV.ContextMenuStrip = this.ctxmnuProjectTree;
            this.projectTV.Dock = System.Windows.Forms.DockStyle.Fill;
            this.projectTV.FullRowSelect = false;
            this.projectTV.ImageList = this.TreeImageList;
            this.projectTV.Location = new System.Drawing.Point(0, 0);
            this.projectTV.Name = "projectTV";
            this.projectTV.Size = new System.Drawing.Size(433, 507);
            this.projectTV.TabIndex = 1;
            this.projectTV.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.ProjectTvNodeMouseDoubleClick);
            this.projectTV.ShowingContextMenu += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.ProjectTvShowingContextMenu);
            // 
            // ctxmnuProjectTree
            // 
            this.ctxmnuProjectTree.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsGenerateStructures,
            this.tsGenerateAsXML,
            this.tsApplyTransformation,
            this.tsExploreOutputDirectory,
            this.tsClearAllOutput,
            this.tsSeparator1,
            this.openToolStripMenuItem,
            this.tsAddExistingFile,
            this.deleteToolStripMenuItem,
            this.tsProjectProperties});
            this.ctxmnuProjectTree.Name = "ctxmnuProjectTree";
            this.ctxmnuProjectTree.Size = new System.Drawing.Size(204, 230);
            // 
            // tsGenerateStructures
            // 
            this.tsGenerateStructures.Image = Essential.Editor.Properties.Resources.gear16;
            this.tsGenerateStructures.Name = "tsGenerateStructures";
            this.tsGenerateStructures.Size = new System.Drawing.Size(203, 22);
            this.tsGenerateStructures.Text = "Generate &Structures";
            this.tsGenerateStructures.Click += new System.EventHandler(this.TsGenerateStructuresClick);
            // 
            // tsGenerateAsXML
            // 
            this.tsGenerateAsXML.Image = Essential.Editor.Properties.Resources.gear16;
            this.tsGenerateAsXML.Name = "tsGenerateAsXML";
            this.tsGenerateAsXML.Size = new System.Drawing.Size(203, 22);
            this.tsGenerateAsXML.Text = "Generate as &XML";
            this.tsGenerateAsXML.Click += new System.EventHandler(this.TsGenerateAsXmlClick);
            // 
            // tsApplyTransformation
            // 
            this.tsApplyTransformation.Image = Essential.Editor.Properties.Resources.gear16;
            this.tsApplyTransformation.Name = "tsApplyTransformation";
            this.tsApplyTransformation.Size = new System.Drawing.Size(203, 22);
            this.tsApplyTransformation.Text = "Apply &Transformation";
            this.tsApplyTransformation.Click += new System.EventHandler(this.TsApplyTransformationClick);
            // 
            // tsExploreOutputDirectory
            // 
            this.tsExploreOutputDirectory.Name = "tsExploreOutputDirectory";
            this.tsExploreOutputDirectory.Size = new System.Drawing.Size(203, 22);
            this.tsExploreOutputDirectory.Text = "&Explore Output directory";
            this.tsExploreOutputDirectory.Click += new System.EventHandler(this.TsExploreOutputDirectoryClick);
            // 
            // tsClearAllOutput
            // 
            this.tsClearAllOutput.Name = "tsClearAllOutput";
            this.tsClearAllOutput.Size = new System.Drawing.Size(203, 22);
            this.tsClearAllOutput.Text = "&Clear all";
            this.tsClearAllOutput.Click += new System.EventHandler(this.TsClearAllOutputClick);
            // 
            // tsSeparator1
            // 
            this.tsSeparator1.Name = "tsSeparator1";
            this.tsSeparator1.Size = new System.Drawing.Size(200, 6);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(203, 22);
            this.openToolStripMenuItem.Tag = "Edit";
            this.openToolStripMenuItem.Text = "&Edit";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.OpenToolStripMenuItemClick);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Image = Essential.Editor.Properties.Resources.delete;
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(203, 22);
            this.deleteToolStripMenuItem.Tag = "Delete";
            this.deleteToolStripMenuItem.Text = "&Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.DeleteToolStripMenuItemClick);
            // 
            // tsProjectProperties
            // 
            this.tsProjectProperties.Image = Essential.Editor.Properties.Resources.ProjectProperties16;
            this.tsProjectProperties.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.tsProjectProperties.Name = "tsProjectProperties";
            this.tsProjectProperties.Size = new System.Drawing.Size(203, 22);
            this.tsProjectProperties.Text = "Properties...";
            this.tsProjectProperties.Click += new System.EventHandler(this.TsProjectPropertiesClick);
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
            this.TreeImageList.Images.SetKeyName(24, "gear16.png");
            // 
            // tsAddExistingFile
            // 
            this.tsAddExistingFile.Image = Essential.Editor.Properties.Resources.Open16;
            this.tsAddExistingFile.Name = "tsAddExistingFile";
            this.tsAddExistingFile.Size = new System.Drawing.Size(203, 22);
            this.tsAddExistingFile.Text = "&Add existing file...";
            this.tsAddExistingFile.Click += new System.EventHandler(this.TsAddExistingFileClick);
            // 
            // ProjectExplorerWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(433, 507);
            this.Controls.Add(this.projectTV);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ProjectExplorerWindow";
            this.Text = "Project Explorer";
            this.ctxmnuProjectTree.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion



    }
}
