/*
 * Drives project actions through the running main window and checks that the tree, the saved
 * project file and the files on disk agree afterwards. xUnit creates a new instance for each test,
 * so each test gets its own sample project and its own form, stopped again in Dispose. The tests
 * act through ProjectService and the explorer's context menu, and call Ui.Pump after actions that
 * open windows. They read the project back with EssentialLoader.LoadAndIndex to compare it with
 * what is shown. Others cover validation output, the error list, the output window and the project
 * property grid.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Essential.Core.Services;
using Essential.Editor;
using Essential.Editor.Services;
using Essential.Model;
using Essential.Model.Project;
using File = System.IO.File;
using Xunit;

namespace Essential.Tests
{
	public class ProjectJobTests : IDisposable
	{
		private readonly MainForm _form;
		private readonly string _project;

		public ProjectJobTests()
		{
			_project = SampleProject.Write();
			_form = Ui.Start(_project);
		}

		public void Dispose()
		{
			Ui.Stop(_form);
		}

		private string Dir
		{
			get { return Path.GetDirectoryName(_project); }
		}

		private TreeNode ProjectNode
		{
			// SingleOrDefault gives null once the project is closed, which
			// CloseProjectEmptiesTheTree relies on.
			get { return _form.ProjectExplorerWindow.ProjectTV.Nodes.Cast<TreeNode>().SingleOrDefault(); }
		}

		private ToolStripItem MenuItem(string name)
		{
			// Context menu items are looked up by their control name, such as tsClearAllOutput.
			return _form.ProjectExplorerWindow.ProjectTV.ContextMenuStrip.Items[name];
		}

		[Fact]
		public void NewProjectIsWrittenAndShown()
		{
			var path = Path.Combine(TestFiles.NewFolder(), "Fresh.essprj");

			Assert.True(_form.ProjectService.CreateProject(path));

			// The saved file shows the new project's author as the current user name, version 0.01
			// and output directory .\bin.
			var saved = EssentialLoader.LoadAndIndex(path);
			Assert.Equal("Fresh", saved.Name);
			Assert.Equal(Environment.UserName, saved.Author);
			Assert.Equal("0.01", saved.ReadProperty(EWellKnownProperties.EssentialVersion));
			Assert.Equal(".\\bin", saved.ReadProperty(EWellKnownProperties.OutputDirectory));
			Assert.Equal("Fresh", ProjectNode.Text);
		}

		[Fact]
		public void CloseProjectEmptiesTheTree()
		{
			Assert.True(_form.ProjectService.CloseProject());

			Assert.Null(ProjectNode);
			Assert.Null(Globals.Instance.CurrentProject);
		}

		[Theory]
		[InlineData("New.meta", "Metamodels", "namespace New")]
		[InlineData("New.ess", "Models", "namespace New")]
		[InlineData("New.stg", "Templates", "group New;")]
		[InlineData("New.sta", "Templates", "group New;")]
		[InlineData("New.ctl", "Control", "//Control file created by")]
		[InlineData("New.mtrx", "Transformations", "namespace New")]
		[InlineData("New.xml", null, "<New>")]
		[InlineData("New.txt", null, "")]
		public void NewFileIsWrittenAddedAndShown(string name, string folder, string text)
		{
			// Each extension gets its own starter text and explorer folder. A null folder means
			// the file is shown directly under the project node.
			Assert.True(_form.ProjectService.CreateFile(name));

			Assert.Contains(text, File.ReadAllText(Path.Combine(Dir, name)));
			Assert.Contains(EssentialLoader.LoadAndIndex(_project).Content.File, f => f.Path == name);
			var parent = folder == null ? ProjectNode : ProjectNode.Nodes.Cast<TreeNode>().Single(n => n.Text == folder);
			Assert.Contains(parent.Nodes.Cast<TreeNode>(), n => n.Text == name);
		}

		[Fact]
		public void NewFilesOfEachKindValidateClean()
		{
			// The starter files of the five checked kinds must validate together without any
			// error.
			foreach (var name in new[] { "New.meta", "New.ess", "New.stg", "New.ctl", "New.mtrx" })
			{
				_form.ProjectService.CreateFile(name);
			}

			Assert.True(_form.ProjectService.ValidateProject());
		}

		[Fact]
		public void AddedAndDeletedFilesAgreeInTreeProjectAndDisk()
		{
			File.WriteAllText(Path.Combine(Dir, "Extra.meta"), "namespace Extra { }");
			// "Add existing file" stores a file of the project folder by its relative path
			var relative = (string)typeof(ProjectManagerService).GetMethod("BuildRelativePath", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Path.Combine(Dir, "Extra.meta") });
			Assert.Equal("Extra.meta", relative);
			_form.ProjectService.InsertFileInProject(relative);
			Assert.Contains(ProjectNode.Nodes[0].Nodes.Cast<TreeNode>(), n => n.Text == "Extra.meta");
			Assert.Contains(EssentialLoader.LoadAndIndex(_project).Content.File, f => f.Path == "Extra.meta");
			// The file is open in the editor when it is deleted; afterwards, no document may
			// remain active.
			_form.ProjectService.OpenFile("Extra.meta");
			Ui.Pump();

			// After deletion, the file must be gone from the tree, the saved project and the disk
			// alike.
			_form.ProjectService.DeleteFile("Extra.meta", false);
			_form.EditSurface.SaveAll();

			Assert.Null(_form.EditSurface.ActiveDocument);
			Assert.DoesNotContain(ProjectNode.Nodes[0].Nodes.Cast<TreeNode>(), n => n.Text == "Extra.meta");
			Assert.DoesNotContain(EssentialLoader.LoadAndIndex(_project).Content.File, f => f.Path == "Extra.meta");
			Assert.False(File.Exists(Path.Combine(Dir, "Extra.meta")));
		}

		[Fact]
		public void ChangedOutputDirectoryStaysAfterReopening()
		{
			_form.ProjectService.ShowProjectProperties();
			Ui.Pump();
			// The property window is taken as the active document, or else found as the form that
			// owns a DataGridView.
			var window = (ProjectPropertyWindow)_form.EditSurface.ActiveDocument ?? Ui.Find<DataGridView>(_form).Select(g => (ProjectPropertyWindow)g.FindForm()).First();
			var grid = Ui.Find<DataGridView>(window).Single();
			// Column 0 holds property names and column 1 holds their values.
			var row = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "OutputDirectory");
			row.Cells[1].Value = "out";

			Assert.True(window.IsDirty);
			window.SaveFile();
			// Reloading from disk shows that the edited value was saved, not only kept in the
			// window.
			Assert.True(_form.ProjectService.LoadProject(_project));

			Assert.Equal("out", Globals.Instance.CurrentProject.ReadProperty(EWellKnownProperties.OutputDirectory));
		}

		[Fact]
		public void ValidationReportsEachFileAndListsTheErrors()
		{
			File.WriteAllText(Path.Combine(Dir, "Garage.ess"), SampleProject.Model.Replace("Person ann { Name = \"Ann\"; }", "Person ann { }"));

			Assert.False(_form.ProjectService.ValidateProject());

			_form.OutputWindow.ActiveSource = EOutputMessageSource.Application;
			var output = Ui.Find<TextBox>(_form.OutputWindow).Single().Text;
			// Logged paths are relative to the project folder, so they begin with the directory
			// separator.
			Assert.Contains("Parsing metamodel file: " + Path.DirectorySeparatorChar + "Cars.meta", output);
			Assert.Contains("Parsing control file:   " + Path.DirectorySeparatorChar + "Gen.ctl", output);
			Assert.Contains("Validation completed with 1 errors, 0 warnings.", output);
			var list = _form.ErrorWindow.ErrorListView;
			// WaitFor polls until the list holds exactly the one row.
			Assert.True(Ui.WaitFor(() => list.Items.Count == 1));
			var row = list.Items[0];
			// The columns are level, message, file, line and column, the last two counted from 1.
			Assert.Equal(new[] { "Error", "Missing compulsory property 'Name' in instance 'ann'", "Garage.ess", "3", "3" },
				row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));

			row.Selected = true;
			Ui.DoubleClick(list, System.Drawing.Point.Empty);
			Ui.Pump();
			var caret = ((ICSharpCode.TextEditor.TextEditorControl)_form.EditSurface.ActiveDocument.Editor).ActiveTextAreaControl.Caret;
			Assert.Equal(2, caret.Line);
			Assert.Equal(2, caret.Column);
		}

		[Fact]
		public void ClearAllRefusesTheModelFolderWrittenWithATrailingSeparator()
		{
			// Sets the output directory to the project folder itself, with a separator at the end.
			Globals.Instance.CurrentProject.SaveProperty(EWellKnownProperties.OutputDirectory, Dir + Path.DirectorySeparatorChar);
			// captions collects the caption of each message box shown from here on, answered with
			// OK.
			var captions = Ui.Answer(DialogResult.OK);

			MenuItem("tsClearAllOutput").PerformClick();

			Assert.Equal(new[] { "Not so fast boy/girl!" }, captions);
			// After the refusal, the project's own files are still in place.
			Assert.True(File.Exists(Path.Combine(Dir, "Cars.meta")));
		}

		[Fact]
		public void ExploreOutputDirectoryStartsTheFileBrowser()
		{
			var bin = TestFiles.NewFolder();
			var record = Path.Combine(bin, "args.txt");
			// Writes a shell script named explorer that writes its arguments to args.txt. Once its
			// folder is put first on PATH, the menu command starts this script, so the test can
			// read the path it was given.
			File.WriteAllText(Path.Combine(bin, "explorer"), "#!/bin/sh\necho \"$@\" > '" + record + "'\n");
			System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "explorer")).WaitForExit();
			var path = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
			try
			{
				MenuItem("tsExploreOutputDirectory").PerformClick();
				// The started process writes the record on its own schedule, so WaitFor polls for
				// the file.
				Assert.True(Ui.WaitFor(() => File.Exists(record)));
			}
			finally
			{
				// PATH is restored even if the click or the wait fails.
				Environment.SetEnvironmentVariable("PATH", path);
			}
			// The argument must be the full path of the project's .\bin output directory.
			Assert.Equal(new DirectoryInfo(Path.Combine(Dir, ".\\bin")).FullName, File.ReadAllText(record).Trim());
		}

		[Fact]
		public void OutputBuffersKeepTheirTextAndClearEmptiesTheShownOne()
		{
			var output = _form.OutputWindow;
			var box = Ui.Find<TextBox>(output).Single();
			// Lines from different sources go to separate buffers; the combo decides which buffer
			// the text box shows.
			output.WriteLine(EOutputMessageSource.Generation, "generated");
			output.WriteLine(EOutputMessageSource.UserLog, "user");
			var combo = Ui.Find<ToolStrip>(output).Single().Items.OfType<ToolStripComboBox>().Single();

			combo.SelectedItem = "Generation";
			// Each written line is preceded by \r\n, so a buffer holding one line starts with that
			// break.
			Assert.Equal("\r\ngenerated", box.Text);
			combo.SelectedItem = "Application";
			Assert.EndsWith("\r\nuser", box.Text);
			// Clear empties only the buffer shown; the Generation buffer still holds its line when
			// shown again.
			output.Clear();
			Assert.Equal(string.Empty, box.Text);
			combo.SelectedItem = "Generation";
			Assert.Equal("\r\ngenerated", box.Text);

			var wrap = Ui.Find<ToolStrip>(output).Single().Items.OfType<ToolStripButton>().Single(b => b.Text == "Toggle Word Wrap");
			wrap.PerformClick();
			Assert.True(box.WordWrap);
		}

		[Fact]
		public void OutputScrollsToItsLastLineAndIsReplacedWhileSelected()
		{
			var output = _form.OutputWindow;
			var box = Ui.Find<TextBox>(output).Single();
			output.ActiveSource = EOutputMessageSource.Generation;
			for (int i = 0; i < 40; i++) output.WriteLine(EOutputMessageSource.Generation, "line {0}", i);

			Ui.Pump();
			// height is the pixel distance from the first to the last character of the 40 lines,
			// measured before scrolling.
			int top = box.GetPositionFromCharIndex(0).Y;
			int height = box.GetPositionFromCharIndex(box.TextLength).Y - top;
			output.ScrollToEnd();
			Ui.Pump();
			// the text has moved by all but the height that the box shows
			Assert.InRange(Math.Abs(box.GetPositionFromCharIndex(0).Y - top), height - box.ClientSize.Height, height);

			// With all the text selected, Clear must still leave the box empty.
			box.SelectAll();
			output.Clear();
			Assert.Equal(string.Empty, box.Text);
		}
	}
}
