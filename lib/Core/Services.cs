/*
 * Declares the services that the editor shell offers to the rest of the program. These cover the
 * output window, transformation and generation runs, the model explorer, parsing, single-editor
 * operations, the edit surface and project management. Only EOutputMessageSource carries values of
 * its own; everything else is an interface.
 */
using System;
using System.Collections.Generic;

namespace Essential.Core.Services
{
	/// <summary>
	/// The output window keeps one buffer for each of the first four; the others write into the
	/// buffer whose combo label fits them.
	/// </summary>
	public enum EOutputMessageSource
	{
		/// <summary>
		/// The first four names take the values 0 to 3 in order. These are the only distinct
		/// values, so every alias below lands in one of these four buffers.
		/// </summary>
		Application,
		Build,
		FullValidation,
		Generation,
		/// <summary>
		/// Activity and UserLog share Build's value, so they compare equal to it. For example,
		/// EOutputMessageSource.Activity == EOutputMessageSource.Build is true.
		/// </summary>
		Activity = Build,
		UserLog = Build,
		/// <summary>
		/// Parser and Message share Application's value, 0.
		/// </summary>
		Parser = Application,
		Message = Application,
		/// <summary>
		/// Other shares Generation's value, 3.
		/// </summary>
		Other = Generation
	}

	public interface IOutputService
	{
		EOutputMessageSource ActiveSource { get; set; }

		void Focus();

		void WriteLine(EOutputMessageSource source, string data);

		void WriteLine(EOutputMessageSource source, string format, params object[] args);

		void Clear();

		void ScrollToEnd();
	}

	public interface ITransformationContext
	{
		bool IsValid { get; }

		void ReportErrors();

		void Execute();
	}

	public interface IGenerator
	{
		bool AreSettingsValid { get; }

		void ReportErrors();

		void Execute();
	}

	public interface IModelExplorerService
	{
		void Update(string fileName, IModel model);
	}

	public interface IParsingService
	{
		void Clear();

		IModel Parse(string file, string content, IEditorService editorService);
	}

	public interface IEditorService
	{
		event EventHandler IsDirtyChanged;

		string FilePath { get; }

		bool IsDirty { get; }

		string Content { get; set; }

		object Editor { get; }

		void OpenFile(string filePath);

		void SaveFile();

		bool CloseEditor();

		void JumpToLocation(int line, int column);

		/// <summary>
		/// Takes a character offset and a length, unlike JumpToLocation, which takes a line and a
		/// column.
		/// </summary>
		void JumpToIndex(int index, int lenght);

		void SelectText(IModelElement modelElement);

		void Cut();

		void Copy();

		void Paste();
	}

	public interface IEditSurfaceService
	{
		void SaveAll();

		string SaveCurrentEditingFile();

		string GetCurrentContentForFile(string file);

		void OpenFileAndGoto(string filepath, int line, int column);

		void OpenFileAndSelect(string filepath, int index, int length);

		void OpenProjectProperties();

		bool CloseFile(string filepath);

		bool CloseAll();

		bool CloseAllButThis(string filepath);

		void CreateContainerForEditor(string title, string filePath, object form);

		void CloseEditorContainer(string filepath);

		void JumpToLocation(IModelElement modelElement);
	}

	public interface IProjectManagerService
	{
		object CodeCompletionImageList { get; set; }

		IList<string> GetProjectFiles();

		string GetCurrentContentForFile(string file);

		void SaveProjectFile();

		void ShowOutputWindow(string key);

		void OpenFile(string file);

		void OpenFileAndGoto(string file, int line, int column);

		void OpenFileAndSelect(string file, int index, int length);

		void DeleteFile(string file, bool askForConfirmation);

		void AddFileToProject();

		void ShowProjectProperties();

		IParsingService GetParserForMode(string mode);

		IGenerator GetGenerator(string inputFile, string generatorSelector);

		ITransformationContext GetTransformationContext(string file);
	}
}
