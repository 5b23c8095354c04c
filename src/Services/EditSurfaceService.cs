/*
 * Keeps the editors opened for files and any other registered windows, and routes file, clipboard
 * and navigation commands to them. OpenFileAndGoto and OpenFileAndSelect either bring back the
 * editor already stored in Editors under that path or have InternalOpenFile build one by
 * extension, store it, load the file and hook its dirty flag. Editors and OtherForms are the
 * shared state, and the closing methods loop over copies of their keys. The dock panel's active
 * document is the target for Cut, Copy, Paste and single-file saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using WeifenLuo.WinFormsUI.Docking;

using Essential.Core;
using Essential.Core.Services;
using System.Globalization;
using ICSharpCode.TextEditor;

namespace Essential.Editor.Services
{
	public class EditSurfaceService : IEditSurfaceService
	{
		/// <summary>
		/// Open editors keyed by the exact path string they were opened with, using the default
		/// case-sensitive comparer, so a differently spelled path to the same file opens a second
		/// editor.
		/// </summary>
		Dictionary<string, IEditorService> Editors = new Dictionary<string,IEditorService>();
		/// <summary>
		/// Non-editor windows keyed by the id given to RegisterWindow; CloseAll and CloseAllButThis
		/// close and drop them.
		/// </summary>
		Dictionary<string, Form> OtherForms = new Dictionary<string,Form>();

		/// <summary>
		/// Pseudo-path for the project properties editor; InternalOpenFile recognises it before the
		/// disk check, so no such file has to exist.
		/// </summary>
		const string ESSENTIAL_PROJECT_PROPERTIES = "Project properties.essprj";
		private ContextMenuStrip MenuStrip;
		private IProjectManagerService ProjectService;
		private DockPanel rootPanel;
		
		public EditSurfaceService(IProjectManagerService prjService, DockPanel dockPanel, ContextMenuStrip mnuStrip)
		{
			ProjectService = prjService;
			rootPanel = dockPanel;
			MenuStrip = mnuStrip;
		}

		#region File handling operations

		public void SaveAll()
		{
			// SaveFile is called on every open editor whatever its dirty flag; an exception from
			// one leaves the later ones unsaved.
			foreach (IEditorService editor in Editors.Values)
				editor.SaveFile();
		}
		
		public IEditorService ActiveDocument
		{
			get
			{
				// Null when no document is active or the active one isn't a DocumentWindow.
				return rootPanel.ActiveDocument as DocumentWindow;
			}
		}

		/// <summary>
		/// Saves only the active document and returns its path, or returns null and saves nothing
		/// when none is active.
		/// </summary>
		public string SaveCurrentEditingFile()
		{
			IEditorService editor = ActiveDocument;
			if (editor != null) {
				editor.SaveFile();
				return editor.FilePath;
			}
			return null;
		}

		/// <summary>
		/// A repeated id only focuses the window stored first; the new form is not kept.
		/// </summary>
		public void RegisterWindow(object form, string uniqueId)
		{
			if (OtherForms.ContainsKey(uniqueId)) {
				OtherForms[uniqueId].Focus();
				return;
			}
			OtherForms[uniqueId] = form as Form;
		}

		public void OpenFile(string filepath)
		{
			OpenFileAndGoto(filepath, -1, -1);
		}
		
		/// <summary>
		/// Gives the open editor's current, possibly unsaved text, or null when the path has no
		/// open editor.
		/// </summary>
		public string GetCurrentContentForFile(string file)
		{
			if (Editors.ContainsKey(file))
				return Editors[file].Content;
	
			return null;
		}

		public void OpenFileAndGoto(string filepath, int line, int column)
		{
			//Check if the editor is already open
			if (Editors.ContainsKey(filepath))
			{
				// Reusing the stored editor keeps one tab per path; it is brought to the front
				// before the caret moves.
				IEditorService editor = Editors[filepath];
				((DockContent)editor).Activate();
				editor.JumpToLocation(line, column);
				return;
			}
			InternalOpenFile(filepath).JumpToLocation(line, column);
		}

		public void OpenFileAndSelect(string filepath, int index, int length)
		{
			//Check if the editor is already open
			if (Editors.ContainsKey(filepath))
			{
				IEditorService editor = Editors[filepath];
				((DockContent)editor).Activate();
				editor.JumpToIndex(index, length);
				return;
			}
			InternalOpenFile(filepath).JumpToIndex(index, length);
		}
		
		IEditorService InternalOpenFile(string filepath)
		{	
			IEditorService editor;

			// Checked first because the pseudo-path names no real file and would fail the
			// existence check below.
			if (ESSENTIAL_PROJECT_PROPERTIES.Equals(filepath))
			{
				editor = new ProjectPropertyWindow(this, this.ProjectService, Globals.Instance.CurrentProject);
			}
			else
			{
				FileInfo fileInfo = new FileInfo(filepath);

				if (!fileInfo.Exists) {
					throw new FileNotFoundException(
						String.Format(CultureInfo.InvariantCulture, "File not found: {0}", fileInfo.FullName));
				}

				// Extension keeps its case and the switch compares exactly, so "model.ESS" falls
				// to the default "txt" mode; ".ctl" and ".mtrx" share the "ctl" mode.
				switch (fileInfo.Extension)
				{
					case ".meta":
						editor = new DocumentWindow(this, "meta", this.ProjectService);
						break;
					case ".ess":
						editor = new DocumentWindow(this, "ess", this.ProjectService);
						break;
					case ".stg":
						editor = new DocumentWindow(this, "stg", this.ProjectService);
						break;
					case ".sta":
						editor = new DocumentWindow(this, "sta", this.ProjectService);
						break;
					case ".ctl":
					case ".mtrx":
						editor = new DocumentWindow(this, "ctl", this.ProjectService);
						break;
					default:
						editor = new DocumentWindow(this, "txt", this.ProjectService);
						break;
				}

			}
			// Recorded before OpenFile runs, so the path already counts as open while the file
			// loads.
			Editors[filepath] = editor;
			editor.OpenFile(filepath);
			// Hooked after loading, so a dirty change raised during OpenFile doesn't reach the
			// handler.
			editor.IsDirtyChanged += new EventHandler(editor_IsDirtyChanged);
			return editor;
		}

		public void OpenProjectProperties()
		{
			OpenFile(ESSENTIAL_PROJECT_PROPERTIES);
		}

		private void editor_IsDirtyChanged(object sender, EventArgs e)
		{
			IEditorService editor = sender as IEditorService;
			if (editor == null) return;
			// Events from editors that CloseEditorContainer has already removed are ignored,
			// leaving a closing window's caption alone.
			if (!Editors.ContainsKey(editor.FilePath)) return;

			// A dirty editor gets one trailing "*", e.g. "main.ess" becomes "main.ess*"; a clean
			// one loses every trailing asterisk.
			if (editor.IsDirty) {

				//Change the text to the document
				Form form = editor as Form;
				if (!form.Text.EndsWith("*", StringComparison.Ordinal))
					form.Text = form.Text+"*";
			}
			else {
				//Remove text changes
				Form form = editor as Form;
				if (form.Text.EndsWith("*", StringComparison.Ordinal))
					form.Text = form.Text.TrimEnd('*');
			}
		}

		public bool CloseFile(string filepath)
		{
			// False when the path has no open editor; otherwise whatever CloseEditor reports.
			return Editors.ContainsKey(filepath) && Editors[filepath].CloseEditor();
		}

		public bool CloseAll()
		{
			bool result = true;
			List<string> openEditors = new List<string>();
			openEditors.AddRange(Editors.Keys);

			foreach (string openEditor in openEditors)
			{
				// &= doesn't short-circuit, so every editor is asked to close even after one
				// returns false.
				result &= CloseFile(openEditor);
			}

			foreach (Form form in OtherForms.Values)
			{
				form.Close();
			}
			OtherForms.Clear();
			
			return result; //true - if no change has been marked
		}

		public bool CloseAllButThis(string filepath)
		{
			bool result = true;
			List<string> openEditors = new List<string>();
			openEditors.AddRange(Editors.Keys);

			foreach (string openEditor in openEditors)
			{
				if (openEditor != filepath)
				{
					result &= CloseFile(openEditor);
				}
			}

			// Keys are gathered and removed after the loop, since removing from a Dictionary while
			// enumerating it throws.
			List<string> otherForms = new List<string>();

			foreach (string formKey in OtherForms.Keys)
			{
				if (formKey != filepath)
				{
					otherForms.Add(formKey);
					OtherForms[formKey].Close();
				}
			}

			foreach (string formKey in otherForms)
			{
				OtherForms.Remove(formKey);
			}

			return result; //true - if no change has been marked
		}
		
		public void CreateContainerForEditor(string title, string filePath, object form)
		{
			// The object must be both a Form and a DockContent; it is docked as a document tab,
			// then Tag takes the path and Text the title.
			Form frmActiveDocument = form as Form;

			(form as DockContent).Show(rootPanel, DockState.Document);
			
			frmActiveDocument.Tag = filePath;
			frmActiveDocument.Text = title;
		}

		public void CloseEditorContainer(string filepath)
		{
			if (String.IsNullOrEmpty(filepath)) return;
			
			if (Editors.ContainsKey(filepath))
			{
				IEditorService editor = Editors[filepath];
				// Removed before Close, so the dirty handler ignores anything the closing form
				// raises.
				Editors.Remove(filepath);
				((Form)editor).Close();
			}
		}

		#endregion
	
		#region Editor operations

		/// <summary>
		/// Cut, Copy and Paste act only on the active document and do nothing when none is active.
		/// </summary>
		public void Cut()
		{
			IEditorService editor = ActiveDocument;
			if (editor != null) editor.Cut();
		}
		
		public void Copy()
		{
			IEditorService editor = ActiveDocument;
			if (editor != null) editor.Copy();
		}
		
		public void Paste()
		{
			IEditorService editor = ActiveDocument;
			if (editor != null) editor.Paste();
		}

		public void JumpToLocation(IModelElement modelElement)
		{
			if (modelElement == null) return;
			
			this.OpenFile(modelElement.FileName);
			
			// Relies on OpenFile having made the opened or reused editor the active document.
			IEditorService editor = ActiveDocument;
			if (editor != null) editor.SelectText(modelElement);
		}

		#endregion
	}
}
