/*
 * An editor tab for the project's own settings rather than for a text file. OpenFile fills the
 * name and author boxes and one grid row per EWellKnownProperties value, then hooks the change
 * events and registers the tab with the edit surface. SaveFile writes the fields back into the
 * project and asks the project service to save the project file. The dirty flag drives the save
 * prompt in CloseEditor, and the text-editing members of IEditorService do nothing or return null.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Essential.Core;
using Essential.Core.Services;
using Essential.Model.Project;
using WeifenLuo.WinFormsUI.Docking;

namespace Essential.Editor.Services
{
	/// <summary>
	/// A document tab showing the project's name, author and properties; saving writes them into
	/// the project file.
	/// </summary>
	public class ProjectPropertyWindow : DockContent, IEditorService
	{
		private readonly IEditSurfaceService _editSurface;
		private readonly IProjectManagerService _projectService;
		private readonly EssentialProject _project;
		private readonly TextBox _name = new TextBox();
		private readonly TextBox _author = new TextBox();
		private readonly DataGridView _properties = new DataGridView();
		private bool _isDirty;

		public ProjectPropertyWindow(IEditSurfaceService editSurface, IProjectManagerService projectService, EssentialProject project)
		{
			_editSurface = editSurface;
			_projectService = projectService;
			_project = project;
			// The tab can be a document or float, but cannot dock at the sides.
			DockAreas = DockAreas.Document | DockAreas.Float;

			var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3 };
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			layout.Controls.Add(new Label { Text = "Name", AutoSize = true }, 0, 0);
			layout.Controls.Add(_name, 1, 0);
			layout.Controls.Add(new Label { Text = "Author", AutoSize = true }, 0, 1);
			layout.Controls.Add(_author, 1, 1);
			layout.Controls.Add(new Label { Text = "Properties", AutoSize = true }, 0, 2);
			layout.Controls.Add(_properties, 1, 2);
			_name.Dock = _author.Dock = _properties.Dock = DockStyle.Fill;
			// Users cannot add rows, so the grid keeps exactly one row per enum value.
			_properties.AllowUserToAddRows = false;
			_properties.RowHeadersVisible = false;
			_properties.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			_properties.Columns.Add("Name", "Name");
			_properties.Columns.Add("Value", "Value");
			// The name column is read-only because SaveFile parses it back into an enum value, and
			// an edited name would make Enum.Parse throw.
			_properties.Columns[0].ReadOnly = true;
			Controls.Add(layout);

			// However the tab is closed, the edit surface is told to drop the container for this
			// path.
			FormClosed += (sender, e) => _editSurface.CloseEditorContainer(FilePath);
		}

		public event EventHandler IsDirtyChanged;

		public string FilePath { get; private set; }

		public bool IsDirty
		{
			get { return _isDirty; }
			private set
			{
				// Assigning the current value raises nothing, so a run of edits fires
				// IsDirtyChanged only once until the next save.
				if (_isDirty == value) return;
				_isDirty = value;
				if (IsDirtyChanged != null) IsDirtyChanged(this, EventArgs.Empty);
			}
		}

		public string Content
		{
			get { return null; }
			set { }
		}

		public object Editor
		{
			get { return null; }
		}

		public void OpenFile(string filePath)
		{
			FilePath = filePath;
			_name.Text = _project.Name;
			_author.Text = _project.Author;
			foreach (EWellKnownProperties key in Enum.GetValues(typeof(EWellKnownProperties)))
			{
				_properties.Rows.Add(key.ToString(), _project.ReadProperty(key));
			}
			// The handlers are attached after the fields are filled, so loading the values does
			// not mark the tab dirty.
			_name.TextChanged += (sender, e) => IsDirty = true;
			_author.TextChanged += (sender, e) => IsDirty = true;
			_properties.CellValueChanged += (sender, e) => IsDirty = true;
			_editSurface.CreateContainerForEditor("Project properties", filePath, this);
		}

		public void SaveFile()
		{
			// EndEdit commits a cell that is still being edited, so its new value is written
			// rather than lost.
			_properties.EndEdit();
			_project.Name = _name.Text;
			_project.Author = _author.Text;
			foreach (DataGridViewRow row in _properties.Rows)
			{
				var key = (EWellKnownProperties)Enum.Parse(typeof(EWellKnownProperties), (string)row.Cells[0].Value);
				// A cell that is empty or does not hold a string is saved as null through the as
				// cast.
				_project.SaveProperty(key, row.Cells[1].Value as string);
			}
			_projectService.SaveProjectFile();
			// The flag is cleared only after the project file has been saved; if saving throws,
			// the tab stays dirty.
			IsDirty = false;
		}

		public bool CloseEditor()
		{
			if (IsDirty)
			{
				var result = MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "{0} has been modified.\nDo you want to save the changes?", FilePath),
					"Modified file", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				// Cancel returns false and keeps the tab open; No closes it without saving.
				if (result == DialogResult.Cancel) return false;
				if (result == DialogResult.Yes) SaveFile();
			}
			_editSurface.CloseEditorContainer(FilePath);
			return true;
		}

		public void JumpToLocation(int line, int column)
		{
		}

		public void JumpToIndex(int index, int lenght)
		{
		}

		public void SelectText(IModelElement modelElement)
		{
		}

		public void Cut()
		{
		}

		public void Copy()
		{
		}

		public void Paste()
		{
		}
	}
}
