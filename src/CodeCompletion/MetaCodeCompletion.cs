/*
 * Opens the completion window for meta files the same way as EssentialCodeCompletion, but with a
 * MetaCodeCompletionProvider built from the image list and resource locator.
 */
using ICSharpCode.TextEditor;
using ICSharpCode.TextEditor.Gui.CompletionWindow;
using System.Windows.Forms;
using ICSharpCode.TextEditor.Document;
using Essential.Core;
using Essential.Core.Types;
using Essential.Model.EssentialLang;

namespace Essential.Editor.CodeCompletion
{
	public class MetaCodeCompletion : CodeCompletionBase
	{
		private readonly IResourceLocator _resourceLocator;

		public MetaCodeCompletion(IResourceLocator resourceLocator)
		{
			_resourceLocator = resourceLocator;
		}

		public override void ShowIntellisense(char key, string fileName, TextEditorControl editor, ImageList imageList)
		{
			// A new provider is built on each request, and the base class's Closed handler is
			// attached only when a window was returned.
			var completionDataProvider = new MetaCodeCompletionProvider(imageList, _resourceLocator);

			CodeCompletionWindow window = CodeCompletionWindow.ShowCompletionWindow(editor.FindForm(),
																					editor,
																					fileName,
																					completionDataProvider,
																					'a',
																					true,
																					false);

			if (window != null)
				window.Closed += CodeCompletion_Closed;
		}
	}
}
