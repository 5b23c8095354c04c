/*
 * Builds the editor's main window: a dock panel holding the project explorer, model explorer,
 * error and output tool windows, a menu bar bound to the project and edit surface services, and a
 * reusable find dialog. The constructor creates the windows and services and wires them into each
 * other and into Globals. OnLoad docks the windows, runs the update check and opens a project
 * named on the command line. Closing asks the project service to close the project first and stays
 * open if it refuses.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Essential.Editor.DockPanelTheme;
using Essential.Editor.FindText;
using Essential.Editor.Services;
using Essential.Runtime;
using WeifenLuo.WinFormsUI.Docking;

namespace Essential.Editor
{
	/// <summary>
	/// The main window: the dock panel with the tool windows and documents, and the menus.
	/// </summary>
	public class MainForm : Form
	{
		private readonly string _projectToOpen;
		private readonly DockPanel _dockPanel = new DockPanel();
		private FindDialog _findDialog;

		public MainForm(string projectToOpen)
		{
			_projectToOpen = projectToOpen;
			Text = "Essential";
			Size = new Size(1200, 760);

			_dockPanel.Dock = DockStyle.Fill;
			_dockPanel.Theme = new PlainTheme();
			_dockPanel.DocumentStyle = DocumentStyle.DockingWindow;
			Controls.Add(_dockPanel);

			OutputWindow = new OutputWindow();
			ErrorWindow = new ErrorWindow();
			ModelExplorerWindow = new ModelExplorerWindow();
			ProjectExplorerWindow = new ProjectExplorerWindow();
			// The error reporter writes to the output window and fills the error window's list.
			ErrorReporter = new CustomErrorReporter(OutputWindow) { ListViewControl = ErrorWindow.ErrorListView };
			// The locator must exist before any project is set, because Globals hands
			// CurrentProject to the locator only when one is present.
			Globals.Instance.ResourceLocator = new ResourceLocator();
			ProjectService = new ProjectManagerService(ErrorReporter, ProjectExplorerWindow.ProjectTV, OutputWindow, ModelExplorerWindow.ModelExplorerService, null);
			EditSurface = new EditSurfaceService(ProjectService, _dockPanel, null);
			// The two services depend on each other. The edit surface receives the project service
			// in its constructor, so the project service is created with null and given
			// EditSurface here.
			ProjectService.EditSurface = EditSurface;
			// Globals exposes the same edit surface to code that has no reference to this form.
			Globals.Instance.EditSurfaceService = EditSurface;
			ProjectExplorerWindow.ProjectService = ProjectService;
			ProjectExplorerWindow.Log = OutputWindow;
			ErrorWindow.ProjectService = ProjectService;

			// The menu is added after the Fill-docked panel, so it is docked first: it takes the
			// top edge and the panel fills the rest.
			MainMenuStrip = BuildMenu();
			Controls.Add(MainMenuStrip);
		}

		public OutputWindow OutputWindow { get; private set; }

		public ErrorWindow ErrorWindow { get; private set; }

		public ModelExplorerWindow ModelExplorerWindow { get; private set; }

		public ProjectExplorerWindow ProjectExplorerWindow { get; private set; }

		public CustomErrorReporter ErrorReporter { get; private set; }

		public ProjectManagerService ProjectService { get; private set; }

		public EditSurfaceService EditSurface { get; private set; }

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			ProjectExplorerWindow.Show(_dockPanel, DockState.DockLeft);
			ModelExplorerWindow.Show(_dockPanel, DockState.DockRight);
			ErrorWindow.Show(_dockPanel, DockState.DockBottom);
			// The output window goes into the error window's pane, so the two share the bottom
			// area as tabs. This requires the error window to be shown first.
			OutputWindow.Show(ErrorWindow.Pane, null);
			UpdateCheck.CheckUpdated();
			if (!string.IsNullOrEmpty(_projectToOpen))
			{
				// The path is made absolute relative to the current directory before loading.
				ProjectService.LoadProject(Path.GetFullPath(_projectToOpen));
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// If CloseProject returns false, the window stays open. Cancel is set before the base
			// call so FormClosing handlers see it.
			if (!ProjectService.CloseProject()) e.Cancel = true;
			base.OnFormClosing(e);
		}

		/// <summary>
		/// What the program does with an exception that nothing else handled.
		/// </summary>
		public static void ShowException(Exception ex)
		{
			// Logs the full exception to standard error but shows only the message to the user.
			// Program routes Application.ThreadException here.
			Logger.Log(ex);
			MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private MenuStrip BuildMenu()
		{
			var menu = new MenuStrip();
			// Only Save, Save all, Find in project and Validate get keyboard shortcuts.
			menu.Items.Add(Menu("&File",
				Item("&New project...", NewProject),
				Item("&Open project...", () => ProjectService.LoadProject()),
				Item("&Close project", () => ProjectService.CloseProject()),
				new ToolStripSeparator(),
				Item("New &file...", NewFile),
				Item("&Save", () => ProjectService.SaveCurrentEditingFile(), Keys.Control | Keys.S),
				Item("Save &all", () => ProjectService.SaveProject(), Keys.Control | Keys.Shift | Keys.S),
				new ToolStripSeparator(),
				Item("E&xit", Close)));
			menu.Items.Add(Menu("&Edit",
				Item("Cu&t", () => EditSurface.Cut()),
				Item("&Copy", () => EditSurface.Copy()),
				Item("&Paste", () => EditSurface.Paste()),
				new ToolStripSeparator(),
				Item("&Find in project...", ShowFind, Keys.Control | Keys.Shift | Keys.F)));
			menu.Items.Add(Menu("&Project",
				Item("&Validate", () => ProjectService.ValidateProject(), Keys.F6),
				Item("&Properties...", () => ProjectService.ShowProjectProperties())));
			menu.Items.Add(Menu("&View",
				Item("&Project Explorer", () => ProjectExplorerWindow.Show(_dockPanel)),
				Item("&Model Explorer", () => ModelExplorerWindow.Show(_dockPanel)),
				Item("&Errors", () => ErrorWindow.Show(_dockPanel)),
				Item("&Output", () => OutputWindow.Show(_dockPanel))));
			return menu;
		}

		private static ToolStripMenuItem Menu(string text, params ToolStripItem[] items)
		{
			var menu = new ToolStripMenuItem(text);
			menu.DropDownItems.AddRange(items);
			return menu;
		}

		/// <summary>
		/// Wraps an action as a click handler. Keys.None, the default, means no shortcut is
		/// assigned.
		/// </summary>
		private static ToolStripMenuItem Item(string text, Action action, Keys keys = Keys.None)
		{
			var item = new ToolStripMenuItem(text);
			item.Click += (sender, e) => action();
			if (keys != Keys.None) item.ShortcutKeys = keys;
			return item;
		}

		private void NewProject()
		{
			using (var dialog = new SaveFileDialog { Filter = "Essential Projects (*.essprj)|*.essprj", Title = "New project", DefaultExt = "essprj" })
			{
				// Cancelling the dialog creates nothing.
				if (dialog.ShowDialog(this) != DialogResult.OK) return;
				ProjectService.CreateProject(dialog.FileName);
			}
		}

		private void NewFile()
		{
			// The command does nothing when no project is open.
			if (Globals.Instance.CurrentProject == null) return;
			// Prompt returns null on cancel and trimmed text on OK, so both a cancelled and a
			// blank name are ignored.
			var name = Prompt("New file", "File name (.meta, .ess, .stg, .sta, .ctl, .mtrx, .xml or .txt):");
			if (!string.IsNullOrEmpty(name)) ProjectService.CreateFile(name);
		}

		private void ShowFind()
		{
			// The dialog is reused while it is alive, keeping its criteria and results. It is
			// rebuilt only when it is missing or has been disposed.
			if (_findDialog == null || _findDialog.IsDisposed)
			{
				_findDialog = new FindDialog(ProjectService);
			}
			EditSurface.RegisterWindow(_findDialog, "Find");
			if (!_findDialog.Visible) _findDialog.Show(this);
			_findDialog.Activate();
		}

		private string Prompt(string title, string label)
		{
			using (var form = new Form { Text = title, ClientSize = new Size(420, 90), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false })
			{
				var text = new TextBox { Location = new Point(10, 30), Width = 400 };
				var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(254, 58) };
				var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(335, 58) };
				form.Controls.AddRange(new Control[] { new Label { Text = label, Location = new Point(10, 8), AutoSize = true }, text, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				// Reading the text after ShowDialog still works, because the form is disposed only
				// when the using block ends.
				return form.ShowDialog(this) == DialogResult.OK ? text.Text.Trim() : null;
			}
		}
	}
}
