/*
 * Checks project-wide search: FindCriteria.FindText over the project service, the FindResultSet
 * cursor, and the Find dialog reached from the Edit menu. Edit inserts text into an open editor
 * without saving it, so a hit in that text shows that searching covers unsaved edits. Each test
 * runs on its own freshly written sample project, started in the constructor and stopped in
 * Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Essential.Editor;
using Essential.Editor.FindText;
using ICSharpCode.TextEditor;
using Xunit;

namespace Essential.Tests
{
	public class FindTests : IDisposable
	{
		private readonly MainForm _form;
		private readonly string _dir;

		public FindTests()
		{
			var project = SampleProject.Write();
			_dir = Path.GetDirectoryName(project);
			_form = Ui.Start(project);
		}

		public void Dispose()
		{
			Ui.Stop(_form);
		}

		private TextArea Edit(string file, string text)
		{
			_form.ProjectService.OpenFile(file);
			Ui.Pump();
			var area = ((TextEditorControl)_form.EditSurface.ActiveDocument.Editor).ActiveTextAreaControl.TextArea;
			area.Select(0, 0);
			area.InsertString(text);
			return area;
		}

		private FindResultSet Find(string text, bool matchCase = false, bool regex = false)
		{
			return new FindCriteria { SearchString = text, MatchCase = matchCase, EnableRegularExpressions = regex }.FindText(_form.ProjectService);
		}

		private static int Count(FindResultSet results)
		{
			// Count moves the cursor until MoveNext returns null, so the set it is given is used
			// up afterwards.
			int count = 0;
			while (results.MoveNext() != null) count++;
			return count;
		}

		[Fact]
		public void FindsInFilesAndInUnsavedText()
		{
			Edit("Cars.meta", "// zebra\n");

			// The search ignores case by default. "// zebra" puts the hit at index 3, after "// ",
			// with length 5.
			var hit = Find("ZEBRA").MoveNext();

			Assert.EndsWith("Cars.meta", hit.File);
			Assert.Equal(3, hit.Index);
			Assert.Equal(5, hit.Length);
			Assert.Equal(0, Count(Find("ZEBRA", matchCase: true)));
			// The word Garage occurs twice in the sample project's files.
			Assert.Equal(2, Count(Find("Garage")));
		}

		[Fact]
		public void RegularExpressionsAndEscapedText()
		{
			// As a regular expression the pattern matches two transformation headers. As plain
			// text the backslashes and parenthesis are taken literally, so it matches nothing.
			Assert.Equal(3, Count(Find(@"transformation \w+\(", regex: true)) + 1);
			Assert.Equal(0, Count(Find(@"transformation \w+\(")));
			// The dots and parentheses are matched literally when regular expressions are off.
			Assert.Equal(1, Count(Find("c.Wheels:wheel()")));
			// An unbalanced "(" is an invalid .NET pattern, and Regex reports that with
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => Find("(", regex: true));
		}

		[Fact]
		public void ResultsStepForwardAndBackAtBothEnds()
		{
			// The cursor starts before the first item, so MovePrevious gives null at once.
			// MovePrevious from b goes back to a, and stepping past c gives null.
			// ResetPositionToLast puts the cursor after the last item, so the next MovePrevious
			// returns c.
			var results = new FindResultSet();
			results.AddOcurrence("a", 1, 1);
			results.AddOcurrence("b", 2, 1);
			results.AddOcurrence("c", 3, 1);

			Assert.Null(results.MovePrevious());
			Assert.Equal("a", results.MoveNext().File);
			Assert.Equal("b", results.MoveNext().File);
			Assert.Equal("a", results.MovePrevious().File);
			Assert.Equal("b", results.MoveNext().File);
			Assert.Equal("c", results.MoveNext().File);
			Assert.Null(results.MoveNext());
			results.ResetPositionToLast();
			Assert.Equal("c", results.MovePrevious().File);
			Assert.Equal("b", results.MovePrevious().File);
			Assert.Equal("a", results.MovePrevious().File);
			Assert.Null(results.MovePrevious());
		}

		[Fact]
		public void FindDialogOpensEachHitSelected()
		{
			// Menu texts include their '&' mnemonic markers.
			var find = _form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "&Edit")
				.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "&Find in project...");
			find.PerformClick();
			var dialog = Application.OpenForms.OfType<FindDialog>().Single();
			Ui.Find<TextBox>(dialog).Single().Text = "wheel(";
			var next = Ui.Find<Button>(dialog).Single(b => b.Text == "Find next");

			next.PerformClick();
			Ui.Pump();

			// The hit opens CarsText.stg, found as the editor whose form caption is that file
			// name, with the match selected.
			var editor = Ui.Find<TextEditorControl>(_form).Single(e => e.FindForm().Text == "CarsText.stg");
			Assert.Equal("wheel(", editor.ActiveTextAreaControl.TextArea.SelectedText);

			// Choosing the menu item again must not open a second dialog.
			find.PerformClick();
			Assert.Single(Application.OpenForms.OfType<FindDialog>());
			next.PerformClick();
			Assert.StartsWith("wheel(w)", editor.Text.Substring(editor.ActiveTextAreaControl.TextArea.SelectionStart));
			next.PerformClick();
			Assert.Contains("No more occurrences", Ui.Find<Label>(dialog).Single().Text);

			// In the dialog an invalid pattern is shown as a message in its label instead of being
			// thrown.
			Ui.Find<CheckBox>(dialog).Single(c => c.Text == "Regular expressions").Checked = true;
			Ui.Find<TextBox>(dialog).Single().Text = "(";
			next.PerformClick();
			Assert.StartsWith("Invalid regular expression", Ui.Find<Label>(dialog).Single().Text);
			dialog.Close();
		}
	}
}
