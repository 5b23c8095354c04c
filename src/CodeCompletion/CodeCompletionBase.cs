/*
 * Base for completion popups. Subclasses implement ShowIntellisense, and can attach
 * CodeCompletion_Closed to a window's Closed event so that the window unhooks the handler and is
 * disposed once it closes.
 */
using System;
using ICSharpCode.TextEditor;
using ICSharpCode.TextEditor.Gui.CompletionWindow;
using System.Windows.Forms;

namespace Essential.Editor.CodeCompletion
{
    public abstract class CodeCompletionBase
    {
        public abstract void ShowIntellisense(char key, string fileName, TextEditorControl editor, ImageList imageList);

        internal void CodeCompletion_Closed(object sender, EventArgs e)
        {
            {
                var codeCompletionWindow = sender as CodeCompletionWindow;
                if (codeCompletionWindow != null)
                {
                    // Removing the handler first drops the window's reference to this object
                    // before the window is disposed.
                    codeCompletionWindow.Closed -= CodeCompletion_Closed;
                    codeCompletionWindow.Dispose();
                }
            }
        }
    }
}
