/*
 * Checks code completion in the three editor languages. The static InferCurrentContext methods are
 * fed the text before the caret and must name the expected context. The UI cases start a MainForm
 * on a freshly written sample project, open a file, press Ctrl+Space, pick an item and check the
 * resulting text and selection. Open and Complete share _form and _dir, and Complete relies on
 * Open having made the file the active document.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Essential.Editor;
using Essential.Editor.CodeCompletion;
using Essential.Editor.Services;
using ICSharpCode.TextEditor;
using ICSharpCode.TextEditor.Gui.CompletionWindow;
using Xunit;

namespace Essential.Tests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own project folder and form,
	/// and Dispose stops that form.
	/// </summary>
	public class CompletionTests : IDisposable
	{
		private readonly MainForm _form;
		private readonly string _dir;

		public CompletionTests()
		{
			// SampleProject.Write returns the project file's path, and its folder is where Open
			// writes the files it edits.
			var project = SampleProject.Write();
			_dir = Path.GetDirectoryName(project);
			_form = Ui.Start(project);
		}

		public void Dispose()
		{
			Ui.Stop(_form);
		}

		/// <summary>
		/// Each case is the whole text up to the caret. Inside a class body the expected context is
		/// a property declaration, both at the start and after a finished member such as "int x;".
		/// Directly after the keyword class, only a name can follow, so the context is IdContext.
		/// </summary>
		[Theory]
		[InlineData("", EMetaContext.InitialContext)]
		[InlineData("using ", EMetaContext.NameSpaceContext)]
		[InlineData("extends Cars;\n", EMetaContext.InitialContext)]
		[InlineData("namespace Cars {\n  ", EMetaContext.ClassContext)]
		[InlineData("namespace Cars {\n  class ", EMetaContext.IdContext)]
		[InlineData("namespace Cars {\n  class A {\n    ", EMetaContext.PropertyDeclarationContext)]
		[InlineData("namespace Cars {\n  class A {\n    int x;\n    ", EMetaContext.PropertyDeclarationContext)]
		[InlineData("namespace Cars {\n  class A {\n    string ", EMetaContext.IdContext)]
		public void MetaContexts(string text, EMetaContext context)
		{
			// The meta provider also takes the typed character, here a space.
			Assert.Equal(context, MetaCodeCompletionProvider.InferCurrentContext(' ', text));
		}

		/// <summary>
		/// The case ending in "// note\n" shows that a comment line after a finished value keeps
		/// the property-value context. After "Name = " a name or value is expected, so the context
		/// is IdContext.
		/// </summary>
		[Theory]
		[InlineData("", EEssentialContext.InitialContext)]
		[InlineData("using ", EEssentialContext.NameSpaceContext)]
		[InlineData("using Cars;\n", EEssentialContext.InitialContext)]
		[InlineData("namespace Garage {\n  ", EEssentialContext.InstanceContext)]
		[InlineData("namespace Garage {\n  Car zoe {\n    ", EEssentialContext.PropertyValueContext)]
		[InlineData("namespace Garage {\n  Car zoe {\n    Name = \"x\";\n    // note\n", EEssentialContext.PropertyValueContext)]
		[InlineData("namespace Garage {\n  Car zoe {\n    Name = ", EEssentialContext.IdContext)]
		public void ModelContexts(string text, EEssentialContext context)
		{
			Assert.Equal(context, EssentialCodeCompletionProvider.InferCurrentContext(text));
		}

		/// <summary>
		/// A comment line after a finished statement still leaves the context at StatementContext,
		/// and inside "file(" an argument name is expected.
		/// </summary>
		[Theory]
		[InlineData("", ETrxContext.InitialContext)]
		[InlineData("using ", ETrxContext.NameSpaceContext)]
		[InlineData("namespace Gen {\n  ", ETrxContext.TransformationContext)]
		[InlineData("namespace Gen {\n  transformation ", ETrxContext.IdContext)]
		[InlineData("namespace Gen {\n  transformation Main() {\n    ", ETrxContext.StatementContext)]
		[InlineData("namespace Gen {\n  transformation Main() {\n    x = y;\n    // next\n", ETrxContext.StatementContext)]
		[InlineData("namespace Gen {\n  transformation Main() {\n    file(", ETrxContext.IdContext)]
		public void ControlFileContexts(string text, ETrxContext context)
		{
			Assert.Equal(context, TrxCodeCompletionProvider.InferCurrentContext(text));
		}

		/// <summary>
		/// Writes the text into a project file, opens it, puts the caret at the end and selects
		/// the last selectLength characters.
		/// </summary>
		private TextArea Open(string file, string text, int selectLength = 0)
		{
			// The text is written to disk before the file is opened, so the editor loads this
			// content rather than the sample's.
			File.WriteAllText(Path.Combine(_dir, file), text);
			_form.ProjectService.OpenFile(file);
			// Pump lets pending UI work run, so the opened file is the active document before its
			// editor is read.
			Ui.Pump();
			var area = ((TextEditorControl)_form.EditSurface.ActiveDocument.Editor).ActiveTextAreaControl.TextArea;
			// For example, "using namespace" has 15 characters; with selectLength 9 this selects
			// offsets 6 to 15, which is "namespace". With the default 0 it only places the caret
			// at the end.
			area.Select(text.Length - selectLength, selectLength);
			return area;
		}

		/// <summary>
		/// Opens the file with the text and presses Ctrl+Space at its end as a user does.
		/// </summary>
		private TextArea Complete(string file, string text, Func<CodeCompletionWindow, int> choose, int selectLength = 0)
		{
			var area = Open(file, text, selectLength);
			Ui.PressKey(area, Keys.Control | Keys.Space);
			// Single also asserts that exactly one completion window opened for this editor.
			var window = Ui.Find<CodeCompletionWindow>((TextEditorControl)_form.EditSurface.ActiveDocument.Editor).Single();
			// The chooser sees the open window, so it can assert on its items before returning the
			// index to pick.
			window.SelectedIndex = choose(window);
			Ui.PressKey(area, Keys.Enter);
			return area;
		}

		private static Func<CodeCompletionWindow, int> Item(string text)
		{
			// Items are matched by their exact, case-sensitive ToString. A missing text gives -1.
			return w => w.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf(text);
		}

		[Fact]
		public void PropertyTypeIsInsertedWithItsNameSelected()
		{
			// The type comes with a placeholder name and a semicolon, and the placeholder is
			// selected so that typing replaces it.
			var area = Complete("Cars.meta", "namespace Cars {\n  class A {\n    ", Item("string"));

			Assert.Equal("namespace Cars {\n  class A {\n    string property;\n    ", area.Text);
			Assert.Equal("property", area.SelectedText);
		}

		[Fact]
		public void TypeOfAUsedNamespaceComesWithItsCompulsoryProperties()
		{
			// Person comes from the used Cars namespace. Its compulsory Name is inserted with an
			// empty string, and the body lines take the two-space indent of the caret's line plus
			// a tab.
			var area = Complete("Garage.ess", "using Cars;\nnamespace Garage {\n  ", Item("Person"));

			Assert.Equal("using Cars;\nnamespace Garage {\n  Person name\n  {\n  \tName= \"\";\n  \t\n  }", area.Text);
			Assert.Equal("name", area.SelectedText);
		}

		[Fact]
		public void UnusedPropertiesAreOfferedAndInsertedWithTheirValueSelected()
		{
			// Name is already set on zoe, so the list must leave it out while still offering
			// Doors.
			var area = Complete("Garage.ess", "using Cars;\nnamespace Garage {\n  Car zoe {\n    Name = \"Zoe\";\n    ", w =>
			{
				Assert.DoesNotContain("Name", w.Items.Cast<object>().Select(i => i.ToString()));
				return Item("Doors")(w);
			});

			Assert.EndsWith("    Doors = value;", area.Text);
			Assert.Equal("value", area.SelectedText);
		}

		[Fact]
		public void StatementSnippetIsInsertedWithItsHeadSelected()
		{
			// The head of the snippet is selected for the user to overwrite, and the body is
			// indented from the caret's line.
			var area = Complete("Gen.ctl", "using Garage;\nnamespace Gen {\n  transformation Main() {\n    ", Item("foreach"));

			Assert.Equal("using Garage;\nnamespace Gen {\n  transformation Main() {\n    foreach(var i in col)\n    {\n    \t\n    }", area.Text);
			Assert.Equal("var i in col", area.SelectedText);
		}

		[Fact]
		public void TypingNarrowsTheListAndEscapeClosesIt()
		{
			// Typing "fo" while the list is open narrows it to the one matching item. The 400 ms
			// pump gives the list time to update before it is read.
			Complete("Gen.ctl", "namespace Gen {\n  transformation Main() {\n    ", w =>
			{
				var area = ((TextEditorControl)w.Parent).ActiveTextAreaControl.TextArea;
				area.InsertString("fo");
				Ui.Pump(400);
				Assert.Equal(new[] { "foreach" }, w.Items.Cast<object>().Select(i => i.ToString()));
				Assert.NotNull(w.Parent);
				Ui.PressKey(area, Keys.Escape);
				// Escape detaches the window from the editor, which is seen as a null Parent.
				Assert.Null(w.Parent);
				return 0;
			});
		}

		[Fact]
		public void InstancesAndParametersAreOfferedInExpressions()
		{
			// This case uses a standalone editor that is not part of the form, and it calls the
			// provider directly, starting from a cleared shared ResourceLocator.
			File.WriteAllText(Path.Combine(_dir, "Gen.ctl"), SampleProject.Control);
			Globals.Instance.ResourceLocator.Clear();
			var editor = new TextEditorControl { Text = "using Garage;\nusing Gen;\nnamespace Gen {\n  transformation WriteCar(Car c, string dir) {\n    file(" };
			var area = editor.ActiveTextAreaControl.TextArea;
			area.Select(editor.Text.Length, 0);

			// The names offered must include the enclosing transformation's parameters c and dir,
			// the model instance zoe, the transformation Main and the used namespace Garage.
			var names = new TrxCodeCompletionProvider(null, Globals.Instance.ResourceLocator).GenerateCompletionData("Gen.ctl", area, ' ').Select(d => d.Text).ToList();

			Assert.Contains("c", names);
			Assert.Contains("dir", names);
			Assert.Contains("zoe", names);
			Assert.Contains("Main", names);
			Assert.Contains("Garage", names);
		}

		[Fact]
		public void APickAfterTheDotReplacesOnlyTheWordTypedAfterIt()
		{
			// The period key opens the member list after CarsText. Typing "Ca" preselects Cars,
			// and Enter replaces only the "Ca" after the dot.
			var area = Open("Gen.ctl", "namespace Gen {\n  transformation Main() {\n    x = CarsText");
			var editor = (TextEditorControl)_form.EditSurface.ActiveDocument.Editor;
			Ui.PressKey(area, Keys.OemPeriod);
			area.InsertString(".Ca");
			var window = Ui.Find<CodeCompletionWindow>(editor).Single();
			Assert.Equal("Cars", window.SelectedItem.ToString());
			Ui.PressKey(area, Keys.Enter);
			Assert.EndsWith("x = CarsText.Cars", area.Text);

			// a word that no item starts with, in its case, closes the list: the key after it is typed
			Ui.PressKey(area, Keys.OemPeriod);
			area.InsertString(".car");
			Assert.Empty(Ui.Find<CodeCompletionWindow>(editor));
		}

		[Fact]
		public void APickReplacesTheSelectedPlaceholder()
		{
			// The 9-character placeholder "namespace" is selected when the list opens, so picking
			// Cars replaces it, giving "using Cars".
			var area = Complete("Garage.ess", "using namespace", Item("Cars"), "namespace".Length);

			Assert.Equal("using Cars", area.Text);
		}
	}
}
