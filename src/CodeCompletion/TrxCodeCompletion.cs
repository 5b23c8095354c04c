/*
 * Opens a completion popup for an editor. Each call builds a fresh TrxCodeCompletionProvider from
 * the given image list and the stored resource locator, then shows the window on the editor's
 * form. It hooks the base close handler so the window is disposed after it closes.
 */
using Essential.Core;
using ICSharpCode.TextEditor;
using ICSharpCode.TextEditor.Gui.CompletionWindow;
using System.Windows.Forms;

namespace Essential.Editor.CodeCompletion
{
    public class TrxCodeCompletion : CodeCompletionBase
    {
        private readonly IResourceLocator _resourceLocator;

        public TrxCodeCompletion(IResourceLocator resourceLocator)
        {
            _resourceLocator = resourceLocator;
        }

        public override void ShowIntellisense(char key, string fileName, TextEditorControl editor, ImageList imageList)
        {
            var completionDataProvider = new TrxCodeCompletionProvider(imageList, _resourceLocator);

            var form = editor.FindForm();
            var codeCompletionWindow = CodeCompletionWindow.ShowCompletionWindow(form, editor, fileName,
                completionDataProvider, 'a', true, false);

            // ShowCompletionWindow may return null, and then no handler is attached and nothing
            // needs disposing.
            if (codeCompletionWindow != null)
            {
                codeCompletionWindow.Closed += CodeCompletion_Closed;
            }
        }
    }
}
