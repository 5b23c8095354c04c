/*
 * Holds one entry of the completion list: its display text, an index into the popup's ImageList, a
 * description and an optional symbol type. The shorter constructors chain to the four-argument
 * one, defaulting to index 0, an empty description and a null symbol type.
 */
using System;
using ICSharpCode.TextEditor;
using ICSharpCode.TextEditor.Gui.CompletionWindow;


namespace Essential.Editor.CodeCompletion
{
    public class CompletionData : ICompletionData
    {
        public CompletionData(string text) : this(text, 0, String.Empty, null)
        {
        }

        public CompletionData(string text, int imageIndex) : this(text, imageIndex, String.Empty, null)
        {
        }

        public CompletionData(string text, int imageIndex, string description) : this(text, imageIndex, description, null)
        {
        }

        public CompletionData(string text, int imageIndex, string description, string symbolType)
        {
            Text = text;
            ImageIndex = imageIndex;
            Description = description;
            SymbolType = symbolType;
        }

        public int ImageIndex { get; set; }

        public string Text { get; set; }

        public string Description { get; set; }

        public double Priority
        {
            // Every entry reports the same priority, so none is ranked above another.
            get { return 0.0; }
        }

        public bool InsertAction(TextArea textArea, char ch)
        {
            // Only the key that committed the choice is typed here; the entry's Text is not
            // written by this method, and true is always returned.
            textArea.InsertChar(ch);
            return true;
        }
        
        public string SymbolType { get; private set; }
    }
}
