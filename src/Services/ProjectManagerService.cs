/*
 * Manages the single open Essential project for the editor: creating, loading, saving and closing
 * the project file, and keeping the project tree, the open editors and the project's file list in
 * step. The project model lives in Globals.Instance.CurrentProject, and this service keeps the
 * project file's location and a dictionary of known file paths beside it. Most edits (create, add,
 * delete) change CurrentProject.Content, write the project file and then call LoadTree, which
 * rebuilds both the tree and the path dictionary from the model. ValidateProject parses every
 * known file through the shared ResourceLocator, and the Get* factory methods build parsers,
 * generators and transformation interpreters bound to the current project's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Essential.Editor.Controls;
using System.Diagnostics;
using Essential.Core;
using Essential.Model.Project;
using Essential.Core.Services;
using Essential.Model;
using ICSharpCode.TextEditor;
using System.Xml;
using Essential.Runtime.Model2Xml;
using Essential.Runtime.StructureGenerator;
using Essential.Runtime.TransformationInterpreter;

using System.Security.Principal;
using System.Globalization;
using System.ComponentModel;
using File = Essential.Model.Project.File;


namespace Essential.Editor.Services
{
    public class ProjectManagerService : IProjectManagerService
    {
	    /// <summary>
	    /// Known project files, keyed by path with the same string as value. LoadTree clears it and
	    /// refills it with full paths; InsertFileWithoutSaving adds the caller's string, which may
	    /// be relative, until the next LoadTree. Adding a path that is already present throws
	    /// ArgumentException.
	    /// </summary>
	    private readonly Dictionary<string, string> ProjectFiles = new Dictionary<string, string>();

        private IOutputService Output;
        private DoubleTreeView TreeControl;
        private IErrorReporter ErrorReporter;
        private IModelExplorerService ModelExplorer;
        public IEditSurfaceService EditSurface {get;set;}
        public object CodeCompletionImageList {get;set;}

        /// <summary>
        /// Folder that holds the project file, or an empty string when no project file is set.
        /// </summary>
        public string ProjectPath {
            get {
                if ((ProjectFilePath != null)) {
                    return ProjectFilePath.Directory.FullName;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Set by CreateProject and LoadProject, cleared by CloseProject; SaveProjectFile writes
        /// nothing while it is null.
        /// </summary>
        private FileInfo ProjectFilePath;

        public ProjectManagerService(IErrorReporter errorReporter, DoubleTreeView treeView, IOutputService outputService, IModelExplorerService modelExplorer, ImageList codeCompletionImageList)
        {
            TreeControl = treeView;
            Output = outputService;
            ErrorReporter = errorReporter;
            ModelExplorer = modelExplorer;
            CodeCompletionImageList = codeCompletionImageList;
        }

        public IList<string> GetProjectFiles()
        {
            // Returns a snapshot list, so later changes to the dictionary do not affect it.
            return ProjectFiles.Keys.ToList();
        }

        /// <summary>
        /// The text of the file's open editor, else the file on disk.
        /// </summary>
        public string GetCurrentContentForFile(string file)
        {
            // Returns null when no editor has the file open and the file does not exist on disk.
            return EditSurface.GetCurrentContentForFile(file) ?? (System.IO.File.Exists(file) ? System.IO.File.ReadAllText(file) : null);
        }

        public bool CloseProject()
        {
            // Clear runs even when there is no project, and also when the editors later refuse to
            // close.
            Clear();
            if (Globals.Instance.CurrentProject == null) {
                return true;
            } else {
                // If CloseAll returns false, the project stays current and the tree is untouched;
                // CreateProject and LoadProject then stop and return false.
                if(EditSurface.CloseAll()) {
                    Globals.Instance.CurrentProject = null;
                    ProjectFilePath = null;
                    // LoadTree(null) empties the path dictionary and the tree.
                    LoadTree(null);
                    return true;
                } else {
                    return false;
                }
            }
        }

        public void ShowOutputWindow(string key)
        {
            // The key must be the exact, case-sensitive name of an EOutputMessageSource member;
            // any other string makes Enum.Parse throw ArgumentException.
            Output.ActiveSource = (EOutputMessageSource)Enum.Parse(typeof(EOutputMessageSource), key);
            Output.Focus();
        }

        private void Clear()
        {
            // The parser exists only after GetParserForMode has been called once, hence the null
            // check.
            if (this.parsingService != null) parsingService.Clear();
            Output.Clear();
            // ResourceLocator is cleared too, so parsed models from the previous project are not
            // reused.
            if (Globals.Instance.ResourceLocator != null) Globals.Instance.ResourceLocator.Clear();            
        }

        /// <summary>
        /// Created lazily by GetParserForMode and reused for the lifetime of this service.
        /// </summary>
        private IParsingService parsingService;
        public bool CreateProject(string filePath)
        {
            if(!CloseProject()) return false;
            FileInfo f = new FileInfo(filePath);
            if(!f.Directory.Exists) {
                f.Directory.Create();
            }
            EssentialProject project = new EssentialProject();
            project.LastChange = DateTime.Now;
            project.Author = GetDefaultUser();
            project.Content = new Content();
            project.Content.File = new List<File>();
            // Strips the extension, so "Demo.essprj" gives the project name "Demo"; every
            // occurrence of ".essprj" in the name is removed.
            project.Name = f.Name.Replace(".essprj", "");
            project.Property = new List<Property>();
            project.SaveProperty(EWellKnownProperties.EssentialVersion, "0.01");
            // Stored as a relative path; GetTransformationContext resolves it against the project
            // folder, giving e.g. "C:\\P\\bin" for a project in "C:\\P".
            project.SaveProperty(EWellKnownProperties.OutputDirectory, ".\\bin");
            Globals.Instance.CurrentProject = project;
            // LoadFromDirectory and ProjectFilePath must be set before SaveProject, which only
            // writes when ProjectFilePath is non-null, and before LoadTree, which shows the new
            // project in the tree that CloseProject emptied.
            project.LoadFromDirectory = f.Directory.FullName;
            this.ProjectFilePath = f;
            SaveProject();
            LoadTree(project);
            return true;
        }

        private static string GetDefaultUser()
        {
            string currUser = WindowsIdentity.GetCurrent().Name;
            string[] parts = currUser.Split('\\');
            return parts[parts.Length - 1];
        }

        public bool LoadProject()
        {
            bool loaded = false;
            // Clear runs before the dialog opens, so output is cleared even if the user cancels.
            Clear();
            OpenFileDialog ofd = new OpenFileDialog();
            // Reopens in the folder of the last successfully loaded project; before that, in the
            // Projects folder under the application path.
            if(!String.IsNullOrEmpty(_lastOpenFolder))
            {
                ofd.InitialDirectory = _lastOpenFolder;
            }else{
                ofd.InitialDirectory = Path.Combine(Globals.AppPath, "Projects");
            }
            ofd.Filter = "Essential Projects (*.essprj)|*.essprj";
            ofd.Title = "Select project for opening:";
            if ((System.Windows.Forms.DialogResult.OK == ofd.ShowDialog()))
            {
                loaded = LoadProject(ofd.FileName);
                if(loaded) 
                {
                    // Remembered only after a successful load, so a failed file does not change
                    // the next starting folder.
                    _lastOpenFolder = Path.GetDirectoryName(ofd.FileName);
                }
            }
            return loaded;
        }
        
        public bool LoadProject(string filePath)
        {
            try {
                // Returns false quietly when the current project could not be closed; nothing is
                // logged or shown.
                if(!CloseProject()) return false;
                Output.ActiveSource = EOutputMessageSource.Activity;
                Output.WriteLine(EOutputMessageSource.Activity, "Loading project: {0} ...", filePath);

                // LoadAndIndex parses the file; any exception from here on is reported below
                // instead of propagating.
                EssentialProject essentialProject = EssentialLoader.LoadAndIndex(filePath);
                Globals.Instance.CurrentProject = essentialProject;
                // ProjectFilePath must be set before LoadTree, which combines each file's path
                // with this file's folder.
                this.ProjectFilePath = new FileInfo(filePath);
                LoadTree(Globals.Instance.CurrentProject);
                Output.WriteLine(EOutputMessageSource.Activity, "Loading OK.");
                return true;
            } catch(Exception ex) {
                Output.WriteLine(EOutputMessageSource.Activity, "Error loading project: {0}", filePath);
                Output.WriteLine(EOutputMessageSource.Activity, "{0}", ex);
                Output.WriteLine(EOutputMessageSource.Activity, "");
                Output.Focus();
                // The full exception text goes to the Activity output only; the message box just
                // points there.
                MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "{0} is not a valid project.\nSee output log for more details.", filePath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                return false;
            }           
        }

        public void UnloadProject()
        {
            // Only the global reference is cleared; ProjectFilePath, the tree and the path
            // dictionary keep their values.
            Globals.Instance.CurrentProject = null;
        }

        public void SaveProject()
        {
            // Editors are saved before the project file, so file contents on disk match the file
            // list just written.
            EditSurface.SaveAll();
            SaveProjectFile();
        }

        public void SaveProjectFile()
        {
            if ((this.ProjectFilePath != null) && (Globals.Instance.CurrentProject != null))
            {
                EssentialProject p = Globals.Instance.CurrentProject;
                // LastChange is stamped on the in-memory model right before it is serialized.
                p.LastChange = DateTime.Now;
                XmlSerializationHelper.Save<EssentialProject>(this.ProjectFilePath.FullName, p);
            }
        }

        public void SaveCurrentEditingFile()
        {
            EditSurface.SaveCurrentEditingFile();
        }

        /// <summary>
        /// Parse all project files and report errors in Output and ErrorReporter.
        /// </summary>
        public bool ValidateProject()
        {
            DateTime start = DateTime.Now;

            // Output is cleared both before and after switching to the Parser source, and
            // ErrorReporter is reset so ErrorCount counts only this run.
            Output.Clear();
            ErrorReporter.Clear();

            if (Globals.Instance.ResourceLocator != null) Globals.Instance.ResourceLocator.Clear();

            Output.ActiveSource = EOutputMessageSource.Parser;
            Output.Clear();
            Output.WriteLine(EOutputMessageSource.Parser, "Validate project...");

            // These queries are deferred and filter the dictionary keys case-insensitively, so
            // "A.META" counts as a metamodel file here even though LoadTree's case-sensitive check
            // puts it under the project node.
            var metamodelFiles = ProjectFiles.Keys.Where(pr => pr.EndsWith(".meta", StringComparison.OrdinalIgnoreCase));
            var modelFiles = ProjectFiles.Keys.Where(pr => pr.EndsWith(".ess", StringComparison.OrdinalIgnoreCase));
            var templateFiles = ProjectFiles.Keys.Where(pr => pr.EndsWith(".stg", StringComparison.OrdinalIgnoreCase) ||
                                                            pr.EndsWith(".sta", StringComparison.OrdinalIgnoreCase));
            var transformationFiles = ProjectFiles.Keys.Where(pr => pr.EndsWith(".mtrx", StringComparison.OrdinalIgnoreCase));
            var controlFiles = ProjectFiles.Keys.Where(pr => pr.EndsWith(".ctl", StringComparison.OrdinalIgnoreCase));

            if (Globals.Instance.ResourceLocator != null) Globals.Instance.ResourceLocator.Clear();

            // Groups are parsed in a fixed order: metamodels, models, templates, transformations,
            // then control files.
            foreach (var item in metamodelFiles) {
                // Removes the project folder from the path for display, leaving a leading
                // separator: "C:\\P\\m.meta" in project "C:\\P" shows as "\\m.meta".
                string relativeName = item.Replace(ProjectFilePath.Directory.FullName, "");
                Output.WriteLine(EOutputMessageSource.Parser, "Parsing metamodel file: {0}", relativeName);
                var file = Globals.Instance.ResourceLocator.LocateModel(item, ErrorReporter);
                // A null result means LocateModel could not produce a model; the detailed errors
                // go to ErrorReporter, this line only logs the file name.
                if (file == null) {
                    ReportError("Error: file {0} failed during parsing.", relativeName);
                }
            }
            foreach (var item in modelFiles) {
                string relativeName = item.Replace(ProjectFilePath.Directory.FullName, "");
                Output.WriteLine(EOutputMessageSource.Parser, "Parsing model file:     {0}", relativeName);
                var file = Globals.Instance.ResourceLocator.LocateModel(item, ErrorReporter);
                if (file == null) {
                    ReportError("Error: file {0} failed during parsing.", relativeName);
                }
            }
            foreach (var item in templateFiles) {
                string relativeName = item.Replace(ProjectFilePath.Directory.FullName, "");
                Output.WriteLine(EOutputMessageSource.Parser, "Parsing templates file: {0}", relativeName);
                var file = Globals.Instance.ResourceLocator.LocateModel(item, ErrorReporter);
                if (file == null) {
                    ReportError("Error: file {0} failed during parsing.", relativeName);
                }
            }

            foreach (var item in transformationFiles) 
            {
                string relativeName = item.Replace(ProjectFilePath.Directory.FullName, "");
                Output.WriteLine(EOutputMessageSource.Parser, "Parsing transformation file: {0}", relativeName);
                var file = Globals.Instance.ResourceLocator.LocateModel(item, ErrorReporter);
                if (file == null) 
                {
                    ReportError("Error: file {0} failed during parsing.", relativeName);
                }
            }

            foreach (var item in controlFiles) 
            {
                string relativeName = item.Replace(ProjectFilePath.Directory.FullName, "");
                Output.WriteLine(EOutputMessageSource.Parser, "Parsing control file:   {0}", relativeName);
                var file = Globals.Instance.ResourceLocator.LocateModel(item, ErrorReporter);
                if (file == null) 
                {
                    ReportError("Error: file {0} failed during parsing.", relativeName);
                }
            }
            TimeSpan ts = DateTime.Now - start;
            // Elapsed time is truncated to whole milliseconds.
            Output.WriteLine(EOutputMessageSource.Parser, "Validation completed with {0} errors, {1} warnings. ({2} ms)", ErrorReporter.ErrorCount, ErrorReporter.WarningCount, (int)ts.TotalMilliseconds);

            Output.ScrollToEnd();
            // Warnings do not fail validation; only ErrorCount matters. ReportError writes to
            // Output alone and so does not change this count.
            return ErrorReporter.ErrorCount == 0;
        }

        private void ReportError(String format, params string[] args) 
        {
            Output.WriteLine(EOutputMessageSource.Parser, format, args);
        }

        /// <summary>
        /// Open the given file.
        /// </summary>
        public void OpenFile(String file)
        {
            // OpenFileAndGoto does the path resolution and the file-not-found message for this
            // call.
            OpenFileAndGoto(file, -1, -1);
        }

        /// <summary>
        /// Open the given file (relative paths are resolved against the project folder) and scroll to given position.
        /// </summary>
        public void OpenFileAndGoto(string file, int line, int column)
        {
            string path = BuildAbsolutePath(file);
            try {
                // Only FileNotFoundException is turned into a message box; any other exception
                // from the editor reaches the caller.
                EditSurface.OpenFileAndGoto(path, line, column);
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "File not found:\n{0}", path), "Unable to open file.", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
        }

        public void OpenFileAndSelect(string file, int index, int length)
        {
            string path = BuildAbsolutePath(file);
            // Unlike OpenFileAndGoto, a missing file is not caught here.
            EditSurface.OpenFileAndSelect(path, index, length);
        }

        private string BuildAbsolutePath(string file)
        {
            if(!Path.IsPathRooted(file)) 
            {
                // With no project open ProjectPath is empty, and Path.Combine then returns the
                // relative name unchanged.
                return Path.Combine(this.ProjectPath, file);
            }
            return file;
        }

        private string _lastOpenFolder = string.Empty;

        #region IProjectManagerService Members

        /// <summary>
        /// The mode argument is not used: every caller gets the same parser instance, built with
        /// the ResourceLocator present at its first creation.
        /// </summary>
        public IParsingService GetParserForMode(string mode)
        {
            if(parsingService == null) {
                parsingService = new EssentialParsingService(ErrorReporter, ModelExplorer, Globals.Instance.ResourceLocator);
            }
            return parsingService;
        }

        public IGenerator GetGenerator(string inputFile, string generatorSelector)
        {
            // Matching is exact and case-sensitive; an unknown selector returns null.
            switch(generatorSelector) {
                case "Structures":
                    // Generators always write to the project's "bin" folder, not to the
                    // OutputDirectory property.
                    return new Meta2NetStructureGenerator(inputFile, Path.Combine(Globals.Instance.CurrentProject.LoadFromDirectory, "bin"), this.Output, Globals.Instance.ResourceLocator);
                case "Model2Xml":
                    return new Model2XmlGenerator(inputFile, Path.Combine(Globals.Instance.CurrentProject.LoadFromDirectory, "bin"), this.Output, Globals.Instance.ResourceLocator);
                default:
                    return null;
            }
        }

        public void ShowProjectProperties()
        {
            // Without a project there is nothing to show, so the call does nothing.
            if (Globals.Instance.CurrentProject == null) {
                return;
            }

            EditSurface.OpenProjectProperties();
        }
        #endregion

        private void LoadTree(EssentialProject essentialProject)
        {
            // The dictionary is rebuilt from the model each time, which drops any relative keys
            // added by InsertFileWithoutSaving.
            ProjectFiles.Clear();
            if (essentialProject == null) {
                TreeControl.Nodes.Clear();
                TreeControl.UpdatableNodes.Clear();
                // The null case also ends with SwapTree, so the view shows the now empty tree.
                TreeControl.SwapTree();
                return;
            }

            TreeNode ProjectNode = new TreeNode(essentialProject.Name);
            ProjectNode.ImageKey = "essprj";
            ProjectNode.SelectedImageKey = "essprj";
            // The project node's Tag holds the model, folder nodes have a null Tag, and file nodes
            // hold their File entry.
            ProjectNode.Tag = essentialProject;

            TreeNode Metamodels = new TreeNode("Metamodels");
            Metamodels.ImageKey = "Folder";
            Metamodels.SelectedImageKey = "Folder";
            Metamodels.Tag = null;

            TreeNode Models = new TreeNode("Models");
            Models.ImageKey = "Folder";
            Models.SelectedImageKey = "Folder";
            Models.Tag = null;

            TreeNode Templates = new TreeNode("Templates");
            Templates.ImageKey = "Folder";
            Templates.SelectedImageKey = "Folder";
            Templates.Tag = null;

            TreeNode Transformations = new TreeNode("Transformations");
            Transformations.ImageKey = "Folder";
            Transformations.SelectedImageKey = "Folder";
            Transformations.Tag = null;

            TreeNode ControlFiles = new TreeNode("Control");
            ControlFiles.ImageKey = "Folder";
            ControlFiles.SelectedImageKey = "Folder";
            ControlFiles.Tag = null;

            TreeNode OutputFolder = new TreeNode("Output");
            OutputFolder.ImageKey = "Folder";
            OutputFolder.SelectedImageKey = "Folder";
            // The Output folder is the only folder with a Tag, the string "OUTPUT".
            OutputFolder.Tag = "OUTPUT";

            ProjectNode.Nodes.AddRange(new TreeNode[] { Metamodels, Models, Templates, Transformations, ControlFiles, OutputFolder });

            if (essentialProject.Content != null) {
                foreach (File file in essentialProject.Content.File) {
                    // Relative entries are resolved against the project file's folder; an absolute
                    // entry stays as is, because Path.Combine returns a rooted second argument
                    // unchanged.
                    FileInfo fi = new FileInfo(Path.Combine(ProjectFilePath.Directory.FullName, file.Path));
                    // Two entries that resolve to the same full path make Add throw, stopping the
                    // tree build.
                    ProjectFiles.Add(fi.FullName, fi.FullName);

                    TreeNode newFileTreeNode = new TreeNode(file.Path);
                    newFileTreeNode.Tag = file;

                    // Extension checks are case-sensitive; ".stg" and ".sta" both go to Templates.
                    if (fi.Extension.Equals(".meta")) {
                        newFileTreeNode.ImageKey = "meta";
                        newFileTreeNode.SelectedImageKey = "meta";
                        Metamodels.Nodes.Add(newFileTreeNode);
                    } else if (fi.Extension.Equals(".ess")) {
                        newFileTreeNode.ImageKey = "ess";
                        newFileTreeNode.SelectedImageKey = "ess";
                        Models.Nodes.Add(newFileTreeNode);
                    } else if (fi.Extension.Equals(".stg")) {
                        newFileTreeNode.ImageKey = "STTemplate";
                        newFileTreeNode.SelectedImageKey = "STTemplate";
                        Templates.Nodes.Add(newFileTreeNode);
                    } else if (fi.Extension.Equals(".sta")) {
                        newFileTreeNode.ImageKey = "STTemplate";
                        newFileTreeNode.SelectedImageKey = "STTemplate";
                        Templates.Nodes.Add(newFileTreeNode);
                    } else if (fi.Extension.Equals(".mtrx")) {
                        newFileTreeNode.ImageKey = "TRX";
                        newFileTreeNode.SelectedImageKey = "TRX";
                        Transformations.Nodes.Add(newFileTreeNode);
                    } else if (fi.Extension.Equals(".ctl")) {
                        newFileTreeNode.ImageKey = "Control";
                        newFileTreeNode.SelectedImageKey = "Control";
                        ControlFiles.Nodes.Add(newFileTreeNode);
                    } else {
                        // Files with any other extension are added straight under the project
                        // node, after the six folders.
                        newFileTreeNode.ImageKey = "";
                        ProjectNode.Nodes.Add(newFileTreeNode);
                    }
                }
            }
            
            TreeControl.Nodes.Clear();
            // The new root is placed in UpdatableNodes and becomes visible only when SwapTree runs
            // below.
            TreeControl.UpdatableNodes.Add(ProjectNode);

            // Expand All.
            ProjectNode.ExpandAll();
            TreeControl.SwapTree();
        }

        /// <summary>
        /// Create a new file. Returns true on success. fileName can be relative or absolute path.
        /// If fileName is not absolute, the current project folder is used.
        /// </summary>
        public bool CreateFile(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            // Project files are never created this way; the call reports success without writing
            // anything.
            if (fi.Extension == ".essprj") return true;

            string absoulteFileName;
            if (Path.IsPathRooted(fileName)) {
                absoulteFileName = fileName;
            } else {
                absoulteFileName = Path.Combine(this.ProjectFilePath.Directory.FullName, fileName);
            }
            // Only the name and extension are used to build the template, so passing the relative
            // name is enough.
            string content = CreateDefaultTemplateFor(fileName, fi.Extension.TrimStart('.'));
            // An existing file is never overwritten; the user is told and false is returned.
            if (System.IO.File.Exists(absoulteFileName)) {
                MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "The file {0} already exists.", absoulteFileName), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            // Encoding.UTF8 writes a byte order mark at the start of the file.
            System.IO.File.WriteAllText(absoulteFileName, content, Encoding.UTF8);
            // The file is recorded with the name as given, so a relative name stays relative in
            // the project file.
            InsertFileInProject(fileName);
            return true;
        }
        
        /// <summary>
        /// Open file selector... adds selected files to project.
        /// </summary>
        public void AddFileToProject()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Select file(s) to add to project";
            ofd.Multiselect = true;
            if (ofd.ShowDialog() == DialogResult.OK) {
                foreach (string selectedFile in ofd.FileNames) {
                    // Every file is added to the model first, and the project is saved and the
                    // tree rebuilt once after the loop.
                    InsertFileWithoutSaving(BuildRelativePath(selectedFile));
                }
                SaveProjectAndReloadTree();
            }
        }

        private static string BuildRelativePath(string filePath)
        {
            if (Path.IsPathRooted(filePath)) {
                FileInfo info = new FileInfo(filePath);
                DirectoryInfo dir = new DirectoryInfo(Globals.Instance.CurrentProject.LoadFromDirectory);
                // Strips the project folder prefix plus a separator; a file outside the project
                // folder keeps its full path and is stored as absolute.
                return info.FullName.Replace(dir.FullName + Path.DirectorySeparatorChar, "");
            } else {
                return filePath;
            }
        }

        public void InsertFileInProject(string fileName)
        {
            InsertFileWithoutSaving(fileName);
            // Saves only the project file, not open editors, then rebuilds tree and dictionary.
            SaveProjectAndReloadTree();
        }

        private void InsertFileWithoutSaving(string fileName)
        {
            // Throws ArgumentException if this exact string is already a key, before the model is
            // touched.
            ProjectFiles.Add(fileName, fileName);

            EssentialProject p = Globals.Instance.CurrentProject;
            File newFile = new File() { Path = fileName };
            // A project without a Content element gets one here before the file is appended.
            if (p.Content == null) p.Content = new Content();
            p.Content.File.Add(newFile);
        }

        private void SaveProjectAndReloadTree()
        {
            // Editors are not saved here; only the file list and LastChange are written.
            SaveProjectFile();
            LoadTree(Globals.Instance.CurrentProject);
        }

        /// <summary>
        /// Delete given file. If the file is absolute it will be removed, if relative the project path is prefixed.
        /// </summary>
        public void DeleteFile(string file, bool askForConfirmation)
        {
            if (askForConfirmation)
                if (DialogResult.OK != MessageBox.Show(string.Format(CultureInfo.InvariantCulture,"Do you want to delete the file\n'{0}'?", file), "Question", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2)) {
                    return;
                }

            // The editor is closed before the file is deleted from disk.
            EditSurface.CloseFile(BuildAbsolutePath(file));
            // The string as passed is kept because the project entry is matched against it
            // literally, while the disk path needs to be absolute.
            string savedFile = file;

            if (!Path.IsPathRooted(file)) {
                file = Path.Combine(this.ProjectFilePath.Directory.FullName, file);
            }
            FileInfo fi = new FileInfo(file);
            // FileInfo.Delete does nothing when the file is already gone, so a missing file still
            // leaves the project entry removed.
            fi.Delete();

            // Keyed by the absolute path; the LoadTree call at the end rebuilds the dictionary
            // anyway.
            if (ProjectFiles.ContainsKey(file)) ProjectFiles.Remove(file);

            DeleteFileFromProjectFile(savedFile);
            SaveProjectFile();
            LoadTree(Globals.Instance.CurrentProject);
        }

        private static void DeleteFileFromProjectFile(string key)
        {
            File onRemove = null;
            EssentialProject p = Globals.Instance.CurrentProject;
            // Comparison is an exact, case-sensitive string match, so an entry stored as
            // "m\\a.ess" is not removed by "C:\\P\\m\\a.ess"; only the first match is removed.
            foreach (File f in p.Content.File) {
                if (key == f.Path) {
                    onRemove = f;
                    break;
                }
            }
            if (onRemove != null) {
                p.Content.File.Remove(onRemove);
            }
        }

        public ITransformationContext GetTransformationContext(string file)
        {
            // Any model that is not a TransformationFile, including a null result, leads to the
            // null return at the end.
            var transformationFile = Globals.Instance.ResourceLocator.LocateModel(file) as Essential.Model.Trx.TransformationFile;
            if (transformationFile != null) {
                // A file without a namespace or a transformation gives null.
                var namespaceItem = transformationFile.Namespaces.FirstOrDefault();
                if (namespaceItem != null) {
                    // Only the first transformation of the first namespace is used.
                    var transformation = namespaceItem.Transformations.FirstOrDefault() as Essential.Model.Trx.Transformation;
                    if (transformation != null) {
                        TrxInterpreterSettings settings = new TrxInterpreterSettings();
                        settings.ProjectBasePath = Globals.Instance.CurrentProject.LoadFromDirectory;
                        string targetPath = Globals.Instance.CurrentProject.ReadProperty(EWellKnownProperties.OutputDirectory);
                        // Without an OutputDirectory property, the output goes to the "bin" folder
                        // under the project folder.
                        if (string.IsNullOrEmpty(targetPath)) targetPath = Globals.Instance.CurrentProject.LoadFromDirectory + "\\bin";
                        // A relative path such as ".\\bin" is resolved against the project folder
                        // and normalised, giving "C:\\P\\bin" for project "C:\\P".
                        if (!Path.IsPathRooted(targetPath)) targetPath = new DirectoryInfo(Path.Combine(Globals.Instance.CurrentProject.LoadFromDirectory, targetPath)).FullName;
                        settings.BaseOutputDir = targetPath;
                        // The id is "Namespace.Transformation", e.g. "Shop.DeriveTables".
                        settings.TransformationId = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", namespaceItem.Name, transformation.Name);
                        settings.Trace = true;
                        return new TrxInterpreter(settings, this.Output, Globals.Instance.ResourceLocator);
                    }
                }
            }
            return null;
        }

        public ITransformationContext GetTransformationContextForTrx(string targetDir, string fullQualifiedTrxName, params string[] args)
        {
            EssentialProject cp = Globals.Instance.CurrentProject;
            IResourceLocator resourceLocator = Globals.Instance.ResourceLocator;

            //locate transformation
            var el = resourceLocator.LocateModelElement(fullQualifiedTrxName);
            // Only the first element found for the name is considered, and it must be a
            // Transformation.
            if (el.Count == 0) {
                Output.WriteLine(EOutputMessageSource.Other, "Transformation {0} not found.", fullQualifiedTrxName);
                return null;
            }
            var transformation = el[0] as Essential.Model.Trx.Transformation;
            if (transformation == null) {
                Output.WriteLine(EOutputMessageSource.Other, "Transformation {0} not found.", fullQualifiedTrxName);
                return null;
            }

            TrxInterpreterSettings settings = new TrxInterpreterSettings();
            settings.ProjectBasePath = cp.LoadFromDirectory;
            string targetPath = null;
            // An explicit targetDir overrides the OutputDirectory property; when relative it is
            // still resolved against the project folder below.
            if (targetDir != null) {
                targetPath = targetDir;
            } else {
                targetPath = cp.ReadProperty(EWellKnownProperties.OutputDirectory);
                if (string.IsNullOrEmpty(targetPath)) targetPath = cp.LoadFromDirectory + "\\bin";
            }
            if (!Path.IsPathRooted(targetPath)) targetPath = new DirectoryInfo(Path.Combine(cp.LoadFromDirectory, targetPath)).FullName;
            settings.BaseOutputDir = targetPath;
            // Here the namespace comes from the element's ElementInfo rather than from a parent
            // namespace object.
            settings.TransformationId = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", transformation.ElementInfo.Namespace, transformation.Name);
            settings.Trace = true;
            return new TrxInterpreter(settings, this.Output, resourceLocator);
        }

        private static string CreateDefaultTemplateFor(string filePath, string fileType)
        {
            FileInfo fi = new FileInfo(filePath);
            string fileNameOnly = Path.GetFileNameWithoutExtension(filePath);
            string fileNameAndExtension = fi.Name;
            string userName = GetDefaultUser();
            // fileType is the extension without its dot and is matched case-sensitively; unknown
            // types give an empty file.
            switch (fileType) {
                case "essprj":
                    return string.Format(CultureInfo.InvariantCulture, "<?xml version='1.0' encoding='utf-8' ?>\r\n<EssentialProject xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'\r\n  Name='{0}' Author='{1}' LastModified='{2}' >\r\n  <Content>\r\n  </Content>\r\n</EssentialProject>\r\n",
                        fileNameOnly, userName, XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Utc));
                case "meta":
                    // Doubled braces are escapes for literal braces in string.Format; the
                    // namespace is named after the file name without extension.
                    return string.Format(CultureInfo.InvariantCulture, "//{0}\r\n//Metamodel created by {1} on {2} using Essential\r\n\r\n//extends Namespace;\r\n\r\nnamespace {3}\r\n{{\r\n    class Demo\r\n    {{\r\n    }}\r\n}}\r\n",
                        fileNameAndExtension, userName, DateTime.Now, fileNameOnly);
                case "ess":
                    return string.Format(CultureInfo.InvariantCulture, "//{0}\r\n//Model created by {1} on {2} using Essential\r\n\r\n//using Namespace;\r\n\r\nnamespace {3}\r\n{{\r\n    //type Object1\r\n    //{{\r\n    //}}\r\n}}\r\n",
                        fileNameAndExtension, userName, DateTime.Now, fileNameOnly);
                case "stg":
                    return string.Format(CultureInfo.InvariantCulture, "//{0}\r\n//Template group created by {1} on {2} using Essential\r\n\r\ngroup {3};\r\n\r\ntemplate1(param1, param2) ::= <<\r\n\r\n>>\r\n",
                        fileNameAndExtension, userName, DateTime.Now, fileNameOnly);
                case "sta":
                    return string.Format(CultureInfo.InvariantCulture, "//{0}\r\n//Template group created by {1} on {2} using Essential\r\n\r\ngroup {3};\r\n\r\ntemplate1(param1, param2) ::= <<\r\n\r\n>>\r\n",
                        fileNameAndExtension, userName, DateTime.Now, fileNameOnly);
                case "ctl":
                    // Only the header comment is produced; the fourth argument is not placed in
                    // the text.
                    return string.Format(CultureInfo.InvariantCulture, "//{0}\r\n//Control file created by {1} on {2} using Essential\r\n\r\n",
                        fileNameAndExtension, userName, DateTime.Now, fileNameOnly);
                case "mtrx":
                    return string.Format(CultureInfo.InvariantCulture, "//{0}\r\n//M2M Transformation created by {1} on {2} using Essential\r\n\r\n//using InputModel;\r\n//using GenSettings;\r\n//using OutputModel;\r\n\r\nnamespace {3}\r\n{{\r\n    /* Sample\r\n    m2m_transformation TargetModel DeriveTarget(SourceModel m, Settigs s)\r\n    {{\r\n        Rule1: Target t << Source s\r\n        {{\r\n            t.Name = s.Name;\r\n            t.Tables = [ Table << forall s.Classes ]; \r\n        }}\r\n\r\n        Rule2: Table t << Class c\r\n        {{\r\n            t.Name = c.Name;\r\n            //...\r\n        }}\r\n    }}\r\n    */\r\n}}\r\n",
                        fileNameAndExtension, userName, DateTime.Now, fileNameOnly);
                case "xml":
                    // The XML root element is named after the file name without extension.
                    return string.Format(CultureInfo.InvariantCulture, "<?xml version='1.0' encoding='utf-8' ?>\r\n<!-- {0}\r\nXML file created by {1} on {2} using Essential -->\r\n<{3}>\r\n    <!-- ... -->\r\n</{3}>\r\n",
                        fileNameAndExtension, userName, DateTime.Now, fileNameOnly);
                case "txt":
                default:
                    // Text files and unknown types start empty.
                    return string.Empty;
            }
        }
    }
}
