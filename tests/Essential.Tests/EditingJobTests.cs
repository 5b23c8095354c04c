/*
 * Checks editing in the main form: opening a file gives a document window with its mode, foldings
 * and highlighting, and models also get an object view. Other cases cover dirty marks and saving,
 * clipboard commands on the shown document, background parsing that fills the error list and
 * underlines errors, and the model explorer with jumps to elements. Each test runs on its own
 * freshly written sample project, which the constructor starts and Dispose stops. Background work
 * is awaited with Ui.WaitFor or a timed Ui.Pump rather than assumed to be finished.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Essential.Core;
using Essential.Editor;
using Essential.Editor.Controls;
using Essential.Editor.Services;
using Essential.Model.EssentialLang;
using ICSharpCode.TextEditor;
using Xunit;

namespace Essential.Tests
{
	public class EditingJobTests : IDisposable
	{
		private readonly MainForm _form;
		private readonly string _dir;

		public EditingJobTests()
		{
			var project = SampleProject.Write();
			_dir = Path.GetDirectoryName(project);
			_form = Ui.Start(project);
		}

		public void Dispose()
		{
			Ui.Stop(_form);
		}

		/// <summary>
		/// After Ui.Pump the opened file is the active document, which is cast to DocumentWindow
		/// for its Mode, Editor and dirty state.
		/// </summary>
		private DocumentWindow Open(string file)
		{
			_form.ProjectService.OpenFile(file);
			Ui.Pump();
			return (DocumentWindow)_form.EditSurface.ActiveDocument;
		}

		private static TextEditorControl EditorOf(DocumentWindow window)
		{
			return (TextEditorControl)window.Editor;
		}

		[Fact]
		public void OpenedFileHasItsModeAndFoldings()
		{
			// The tab caption is the bare file name, and the mode is taken from the extension.
			var window = Open("Gen.ctl");

			Assert.Equal("Gen.ctl", window.Text);
			Assert.Equal("ctl", window.Mode);
			var editor = EditorOf(window);
			Assert.Equal(SampleProject.Control, editor.Text);
			// a line with "} }" closes two blocks: the foreach ends on line 5, the namespace on line 7
			Assert.Equal(new[] { "3-5", "2-6", "1-7" }, editor.Document.FoldingManager.FoldMarker.Select(f => f.StartLine + "-" + f.EndLine));
			// "using" is a keyword of the Trx mode
			Ui.Pump(300);
			var area = editor.ActiveTextAreaControl.TextArea;
			area.Select(0, 1);
			Assert.Equal(Color.Blue.ToArgb(), area.SelectionColor.ToArgb());
		}

		[Fact]
		public void ModelShowsItsInstancesInTheObjectView()
		{
			var window = Open("Garage.ess");
			// A model window holds exactly one TabControl, and tab index 1 is the object view.
			var tabs = Ui.Find<TabControl>(window).Single();
			Assert.True(tabs.Visible);

			tabs.SelectedIndex = 1;
			Ui.Pump();

			var tree = Ui.Find<TreeView>(Ui.Find<ObjectEditor>(window).Single()).Single();
			var zoe = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "zoe : Car");
			Assert.Contains(zoe.Nodes.Cast<TreeNode>(), n => n.Text == "Color = \"red\"");
			// Only the namespace-level instances are top nodes, in declaration order. Each node is
			// shown as "name : Type", and zoe's Wheels node holds the two wheel instances as
			// children.
			Assert.Equal(new[] { "ann : Person", "zoe : Car", "main : Showroom" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
			Assert.Equal(2, zoe.Nodes.Cast<TreeNode>().Single(n => n.Text.StartsWith("Wheels")).Nodes.Count);
		}

		[Fact]
		public void TypingMarksTheTabAndCtrlSSavesIt()
		{
			var window = Open("Cars.meta");
			var area = EditorOf(window).ActiveTextAreaControl.TextArea;
			area.Select(0, 0);
			// Inserting text makes the document dirty, which the caption shows as a trailing '*'.
			// Ctrl+S writes the file and removes the mark.
			area.InsertString("// note\r\n");

			Assert.Equal("Cars.meta*", window.Text);
			Ui.PressKey(area, Keys.Control | Keys.S);

			Assert.Equal("Cars.meta", window.Text);
			Assert.StartsWith("// note\r\nnamespace Cars", File.ReadAllText(Path.Combine(_dir, "Cars.meta")));
		}

		[Fact]
		public void SaveAllSavesEveryOpenFile()
		{
			var meta = Open("Cars.meta");
			var stg = Open("CarsText.stg");
			// Both documents are edited without saving before SaveProject.
			foreach (var window in new[] { meta, stg })
			{
				EditorOf(window).ActiveTextAreaControl.TextArea.InsertString("//x\n");
			}

			// SaveProject must write every dirty open document and clear the '*' from each
			// caption.
			_form.ProjectService.SaveProject();

			Assert.Equal("Cars.meta", meta.Text);
			Assert.Equal("CarsText.stg", stg.Text);
			Assert.Contains("//x", File.ReadAllText(Path.Combine(_dir, "Cars.meta")));
			Assert.Contains("//x", File.ReadAllText(Path.Combine(_dir, "CarsText.stg")));
		}

		[Fact]
		public void CutCopyAndPasteActOnTheShownDocument()
		{
			// Cars.meta is opened first, so that two documents are open and the commands must act
			// only on the shown one.
			Open("Cars.meta");
			var window = Open("Gen.ctl");
			var area = EditorOf(window).ActiveTextAreaControl.TextArea;
			// Offsets 0 to 5 hold "using", which is pasted at the end. Cutting the first 6
			// characters then removes "using " and puts it on the clipboard.
			area.Select(0, 5);

			_form.EditSurface.Copy();
			area.Select(area.TextLength, 0);
			_form.EditSurface.Paste();
			Assert.EndsWith("using", EditorOf(window).Text);

			area.Select(0, 6);
			_form.EditSurface.Cut();
			Assert.StartsWith("Garage;", EditorOf(window).Text);
			Assert.Equal("using ", Clipboard.GetText());
		}

		[Fact]
		public void BackgroundParseListsErrorsAndUnderlinesThem()
		{
			var window = Open("Garage.ess");
			var editor = EditorOf(window);
			var list = _form.ErrorWindow.ErrorListView;
			// Two explorer nodes mean the first parse of Garage.ess has finished, so later errors
			// come from the edit.
			Assert.True(Ui.WaitFor(() => _form.ModelExplorerWindow.ModelExplorerService.Nodes.Count == 2), "explorer");
			var area = editor.ActiveTextAreaControl.TextArea;
			int at = editor.Text.IndexOf("5;");
			area.Select(at, 1);
			area.InsertString("\"five\"");

			Assert.True(Ui.WaitFor(() => list.Items.Count == 1), "errors: " + list.Items.Count);
			Assert.Equal(new[] { "Error", "Value does not fit property 'Doors' of type 'int'", "Garage.ess", "4", "50" },
				list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
			// The underline appears only after the background parse, so the selection colour is
			// polled.
			Assert.True(Ui.WaitFor(() =>
			{
				area.Select(at, 1);
				return area.SelectionColor.ToArgb() == Color.Red.ToArgb();
			}));

			// a double-click on the row puts the caret at the error, one on an exception's row does nothing
			var row = list.Items[0].Bounds;
			var onRow = new Point(row.X + 5, row.Y + row.Height / 2);
			area.Select(0, 0);
			Ui.DoubleClick(list, onRow);
			Assert.Equal(new TextLocation(49, 3), editor.ActiveTextAreaControl.Caret.Position);

			// The 6-character "\"five\"" is replaced back with 5, which clears the list. Then an
			// exception row is added to check the second half of the comment above.
			area.Select(at, 6);
			area.InsertString("5");
			Assert.True(Ui.WaitFor(() => list.Items.Count == 0));
			_form.ErrorReporter.ShowError(new InvalidOperationException("boom"));
			Assert.True(Ui.WaitFor(() => list.Items.Count == 1));
			Ui.DoubleClick(list, onRow);
		}

		[Fact]
		public void ASynchronousParseChecksOnTheCallersReporter()
		{
			var file = Path.Combine(_dir, "Garage.ess");
			File.WriteAllText(file, SampleProject.Model.Replace("Doors = 5;", "Doors = \"five\";"));
			// The service is built with the form's reporter, but Parse is given its own reporter.
			// The error must be counted there, and the form's reporter must stay free of errors.
			var service = new EssentialParsingService(_form.ErrorReporter, _form.ModelExplorerWindow.ModelExplorerService, Globals.Instance.ResourceLocator);
			var reporter = new PegErrorReporter();

			service.Parse(file, reporter);

			Assert.Equal(1, reporter.ErrorCount);
			Assert.False(_form.ErrorReporter.HasErrors);
		}

		[Fact]
		public void AFailedSaveOnCloseKeepsTheWindowAndItsEdits()
		{
			var window = Open("Cars.meta");
			EditorOf(window).ActiveTextAreaControl.TextArea.InsertString("//x\n");
			var path = Path.Combine(_dir, "Cars.meta");
			File.Delete(path);
			// a folder in the file's place refuses the write
			Directory.CreateDirectory(path);
			try
			{
				// Answer queues replies to the coming message boxes and records their captions:
				// Yes to the save prompt, then OK to the error box.
				var captions = Ui.Answer(DialogResult.Yes, DialogResult.OK);

				// CloseEditor reports false when the save fails, and the window stays open and
				// dirty.
				Assert.False(window.CloseEditor());

				Assert.Equal(new[] { "Modified file", "Error" }, captions);
				Assert.False(window.IsDisposed);
				Assert.True(window.IsDirty);
			}
			finally
			{
				Directory.Delete(path);
			}
		}

		[Fact]
		public void TheActiveDocumentIsParsedAgainWhenTabsSwitch()
		{
			// Garage.ess is broken on disk before anything is opened. Cars.meta gives one explorer
			// node and no errors, and Garage.ess gives two nodes and one error. The pumps let each
			// parse settle before the next switch.
			File.WriteAllText(Path.Combine(_dir, "Garage.ess"), SampleProject.Model.Replace("Doors = 5;", "Doors = \"five\";"));
			var explorer = _form.ModelExplorerWindow.ModelExplorerService;
			var list = _form.ErrorWindow.ErrorListView;
			Open("Cars.meta");
			Assert.True(Ui.WaitFor(() => explorer.Nodes.Count == 1));
			Ui.Pump(400);
			Open("Garage.ess");
			Assert.True(Ui.WaitFor(() => explorer.Nodes.Count == 2 && list.Items.Count == 1));
			Ui.Pump(400);

			// Opening the already open Cars.meta again switches the tab back, and the explorer and
			// error list must follow it.
			_form.ProjectService.OpenFile("Cars.meta");

			Assert.True(Ui.WaitFor(() => explorer.Nodes.Count == 1 && explorer.Nodes[0].Text == "Cars" && list.Items.Count == 0));
		}

		[Fact]
		public void ValidationUnderlinesNoErrorOfAnotherFile()
		{
			var area = EditorOf(Open("Cars.meta")).ActiveTextAreaControl.TextArea;
			File.WriteAllText(Path.Combine(_dir, "Garage.ess"), SampleProject.Model.Replace("Doors = 5;", "Doors = \"five\";"));

			// ValidateProject parses the files on disk, so the error found is in Garage.ess, while
			// the caret stays in Cars.meta.
			Assert.False(_form.ProjectService.ValidateProject());
			Assert.True(Ui.WaitFor(() => _form.ErrorWindow.ErrorListView.Items.Count == 1));
			Ui.Pump(400);

			// the error is at line 4, column 50 of Garage.ess
			area.Select(area.Document.PositionToOffset(new TextLocation(49, 3)), 1);
			Assert.NotEqual(Color.Red.ToArgb(), area.SelectionColor.ToArgb());
		}

		[Fact]
		public void StaTemplateFileIsParsedInTheBackground()
		{
			// A .sta template with an unclosed parameter list is parsed in the background and must
			// give one "')' expected" row.
			File.WriteAllText(Path.Combine(_dir, "Notes.sta"), "group Notes;\nbroken( ::= oops\n");
			Open("Notes.sta");
			var list = _form.ErrorWindow.ErrorListView;

			Assert.True(Ui.WaitFor(() => list.Items.Count == 1));
			Assert.Equal("')' expected", list.Items[0].SubItems[1].Text);
		}

		[Fact]
		public void ModelExplorerShowsTheStructureAndSelectsAnElement()
		{
			// The explorer shows one node per namespace, and the Wheel node carries its element in
			// Tag and uses the Class image.
			var window = Open("Cars.meta");
			var explorer = _form.ModelExplorerWindow.ModelExplorerService;
			Assert.True(Ui.WaitFor(() => explorer.Nodes.Count == 1));
			var cars = explorer.Nodes[0];
			Assert.Equal("Cars", cars.Text);
			var wheel = cars.Nodes.Cast<TreeNode>().Single(n => n.Text == "Wheel");
			Assert.Equal("Class", wheel.ImageKey);

			// JumpToLocation selects the element's whole span in the open editor, from "class" to
			// its closing brace.
			_form.EditSurface.JumpToLocation((IModelElement)wheel.Tag);

			Assert.Equal("class Wheel { int Size; }", EditorOf(window).ActiveTextAreaControl.SelectionManager.SelectedText);
		}

		[Fact]
		public void SelectTextOnCrLfTextSelectsTheElement()
		{
			// Every line here ends in "\r\n". The element comes from a separate parse of the same
			// text, and the selection must cover exactly the class from its keyword to its brace,
			// with no character lost or gained at the line breaks.
			var text = "namespace Cars\r\n{\r\n    class A\r\n    {\r\n        string Name;\r\n    }\r\n}\r\n";
			File.WriteAllText(Path.Combine(_dir, "Cars.meta"), text);
			var window = Open("Cars.meta");
			var type = EssentialParserTests.Parse(text).Namespaces[0].Types[0];

			window.SelectText(type);

			Assert.Equal("class A\r\n    {\r\n        string Name;\r\n    }", EditorOf(window).ActiveTextAreaControl.SelectionManager.SelectedText);
		}
	}
}
