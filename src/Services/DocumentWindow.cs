using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using Essential.Core;
using Essential.Core.Services;
using Essential.Editor.CodeCompletion;
using Essential.Editor.Controls;
using Essential.Editor.Services;
using Essential.Editor.Services.FoldingStrategies;

using ICSharpCode.TextEditor;
using ICSharpCode.TextEditor.Document;

using WeifenLuo.WinFormsUI.Docking;

namespace Essential.Editor.Services
{
	/// <summary>
	/// Document windows showing file content of open files.
	/// </summary>
	public partial class DocumentWindow : DockContent, IEditorService
	{
        private readonly IEditSurfaceService _editSurface;
        private TextEditorControl _textEditor;
        private ITextEditorProperties _editorSettings;

        private readonly IProjectManagerService _projectService;
        private readonly IParsingService _parsingService;

        private bool _isDirty = false;
        private CodeCompletionBase _cc;

        /// <summary>
        /// Creates a new DocumentWindow.
        /// </summary>
		public DocumentWindow()
		{
			InitializeComponent();
		}

        /// <summary>
        /// The parser is chosen once from the mode and may be null when the project has none for
        /// it. RequestParse checks for null, so such documents are simply never parsed.
        /// </summary>
        public DocumentWindow(IEditSurfaceService editSurface, string mode, IProjectManagerService prjService)
            : this()
        {
            Mode = mode;

            _editSurface = editSurface;
            _projectService = prjService;

            _parsingService = prjService.GetParserForMode(mode);

            // Re-parsing on activation makes the error output follow whichever document tab
            // becomes active.
            Activated += new EventHandler(DocumentWindowActivated);
        }

        private void DocumentWindowActivated(object sender, EventArgs e)
        {
            RequestParse();
        }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        public string Mode { get; set; }
        
        /// <summary>
        /// Occurs when [is dirty changed].
        /// </summary>
        public event EventHandler IsDirtyChanged;

        public string FilePath { get; set; }

        /// <summary>
        /// Gets a value indicating whether this buffer is dirty.
        /// </summary>
        /// <value><c>true</c> if this instance is dirty; otherwise, <c>false</c>.</value>
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            private set
            {
                // IsDirtyChanged fires only on a real transition, so repeated edits to a dirty
                // buffer raise it once.
                if (_isDirty != value)
                {
                    _isDirty = value;

                    // raise event
                    if (IsDirtyChanged != null)
                    {
                        IsDirtyChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public object Editor
        {
            get { return _textEditor; }
        }

        /// <summary>
        /// Opens the specified file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public void OpenFile(string filePath)
        {
            FilePath = filePath;

            FileInfo fi = new FileInfo(filePath);

            _textEditor = CreateEditor();

            // read file contents into text editor
            string content = File.ReadAllText(filePath);
            // Text is assigned before DocumentChanged is subscribed, so loading the file neither
            // sets IsDirty nor reaches the change handler's parse.
            _textEditor.Text = content;

            // install doc changed listner
            _textEditor.Document.DocumentChanged += DocumentDocumentChanged;

            // Only "ess" files use tabEditor, which the designer creates hidden. The editor goes
            // into its text-view page, and every other mode hosts the editor directly on the form.
            if ("ess" == this.Mode)
            {
                // if an essence file display tabs with both text and object views.
                tabEditor.Dock = DockStyle.Fill;
                tabEditor.Visible = true;
                
                tabTextView.Controls.Add(_textEditor);
            }
            else
            {
                // add the TextView control
                Controls.Add(_textEditor);
            }

            // and dockstyle to fill - so control resizes the with dock container
            _textEditor.Dock = DockStyle.Fill;

            _editSurface.CreateContainerForEditor(fi.Name, fi.FullName, this);

            // Under mono a docked document never raises Activated; the panel's change of active
            // document does what the Activated handler would.
            DockPanel panel = DockPanel;
            EventHandler activeDocumentChanged = (sender, e) => { if (panel.ActiveDocument == this) DocumentWindowActivated(sender, e); };
            panel.ActiveDocumentChanged += activeDocumentChanged;
            FormClosed += (sender, e) => panel.ActiveDocumentChanged -= activeDocumentChanged;

            // This must run after CreateEditor, because it hooks KeyDown on the editor's active
            // text area.
            EnableCodeCompletion();

            // update folding
            _textEditor.Document.FoldingManager.UpdateFoldings("", null);

            // try parsing
            RequestParse();
        }

        /// <summary>
        /// The model is located again from FilePath on every switch to the object view.
        /// </summary>
        private void TabEditorSelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabEditor.SelectedTab == tabObjectView)
            {
                // load current model
                objectEditor.ResourceLocator = Globals.Instance.ResourceLocator;
                objectEditor.EditModel(Globals.Instance.ResourceLocator.LocateModel(FilePath));
            }
        }

        private TextEditorControl CreateEditor()
        {
            TextEditorControl textEditor = new TextEditorControl();
            textEditor.IsReadOnly = false;
            textEditor.BorderStyle = BorderStyle.None;

            // Apply custom editor settings, like font, tab indenting
            this._editorSettings = textEditor.TextEditorProperties;

            // set font based on what's installed
            if (Globals.IsFontInstalled("Consolas")) 
            {
                this._editorSettings.Font = new Font("Consolas", 10);
            }
            else {
                this._editorSettings.Font = new Font("Courier New", 10);
            }
                

            // do not display visual indicators, wasn't te end of document
            this._editorSettings.ShowEOLMarker = false;
            this._editorSettings.ShowHorizontalRuler = false;
            this._editorSettings.ShowMatchingBracket = true;
            this._editorSettings.ShowVerticalRuler = false;

            // tab settings
            this._editorSettings.TabIndent = 4;
            this._editorSettings.IndentStyle = IndentStyle.Auto;
            this._editorSettings.IndentationSize = 4;
               
            // behaviour settings
            this._editorSettings.AutoInsertCurlyBracket = true;
            this._editorSettings.EnableFolding = true;

            string path = Globals.EditorModesPath;
            IFoldingStrategy fs = null;

            // If the modes folder is missing, no highlighting is set and fs stays null, so the
            // folding manager gets a null strategy.
            if (Directory.Exists(path))
            {
                var provider = new FileSyntaxModeProvider(path);
                HighlightingManager.Manager.AddSyntaxModeFileProvider(provider);

                // Unlisted modes get double-angle folding but keep the editor's default
                // highlighting.
                switch(this.Mode)
                {
                    case "ess":
                    case "meta":
                        textEditor.SetHighlighting("Essential");
                        fs = new BracketFoldingStrategy();
                        break;

                    case "stg":
                        fs = new DoubleAngleFolding();
                        textEditor.SetHighlighting("StringTemplate-stg");
                        break;

                    case "sta":
                        fs = new DoubleAngleFolding();
                        textEditor.SetHighlighting("StringTemplate-sta");
                        break;

                    case "ctl":
                    case "trx":
                    case "mtrx":
                        fs = new BracketFoldingStrategy();
                        textEditor.SetHighlighting("Trx");
                        break;

                    default:
                        fs = new DoubleAngleFolding();
                        break;
                }
            }

            // wire up "ctrl+s" to Save 
            textEditor.ActiveTextAreaControl.TextArea.KeyDown += (sender, e) =>
            {
                if (e.Control && e.KeyCode == Keys.S)
                {
                    // Ctrl+S saves through the edit surface's current editing file rather than
                    // calling SaveFile here. SuppressKeyPress keeps the "s" out of the text.
                    _editSurface.SaveCurrentEditingFile();

                    e.SuppressKeyPress = true;
                }
            };

            // set folding strategy
            textEditor.Document.FoldingManager.FoldingStrategy = fs;

            return textEditor;
        }

        /// <summary>
        /// _textEditor exists only after OpenFile, so both accessors throw NullReferenceException
        /// before that.
        /// </summary>
        public string Content
        {
            get
            {
                return _textEditor.Text;
            }
            set
            {
                _textEditor.Text = value;
            }
        }

        /// <summary>
        /// Saves this file to disk.
        /// </summary>
        public void SaveFile()
        {
            // IsDirty is cleared only after the write returns. Only UnauthorizedAccessException is
            // caught here, so other IO exceptions reach the caller.
            try
            {
                File.WriteAllText(FilePath, _textEditor.Text);

                IsDirty = false;
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show("Unable to save.\r\nYou don't have write permission in this folder.",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }

        /// <summary>
        /// Closes this edit window and releases all associated resources.
        /// </summary>
        public bool CloseEditor()
        {
            // ask user to save file if modified.
            if (IsDirty)
            {
                DialogResult result = MessageBox.Show(
                    string.Format(CultureInfo.InvariantCulture, "{0} has been modified.\nDo you want to save the changes?", FilePath), 
                    "Modified file", 
                    MessageBoxButtons.YesNoCancel, 
                    MessageBoxIcon.Question, 
                    MessageBoxDefaultButton.Button1);

                // Cancel keeps the window open and reports false. No falls through and closes
                // without writing.
                if (result == DialogResult.Cancel)
                    return false;

                if (result == DialogResult.Yes)
                {
                    // write to disk; a failed write keeps the window and its edits open
                    SaveFile();
                    if (IsDirty)
                        return false;
                }
            }

            // Reaching here means the window is closing, which the true result reports.
            _editSurface.CloseEditorContainer(FilePath);

            return true;
        }

        /// <summary>
        /// Coordinates are zero-based editor line and column, and (-1, -1) means there is no
        /// location.
        /// </summary>
        public void JumpToLocation(int line, int column)
        {
            // if both -1 quit early
            if (line == -1 && column == -1)
                return;

            // Any exception while positioning the caret is ignored, so the jump just stops where
            // it failed.
            try
            {
                _textEditor.ActiveTextAreaControl.Caret.Line = line;
                _textEditor.ActiveTextAreaControl.Caret.Column = column;
                _textEditor.ActiveTextAreaControl.Caret.UpdateCaretPosition();

                _textEditor.Focus();
            }
            catch
            {
            }
        }

        /// <summary>
        /// An index of 0 or less counts as unset, so offset 0 never jumps. For example, index 10
        /// with length 5 selects offsets 10 to 15.
        /// </summary>
        public void JumpToIndex(int index, int lenght)
        {
            // index not set yet
            if (index <= 0) 
                return;

            try
            {
                TextLocation loc1 = _textEditor.ActiveTextAreaControl.Document.OffsetToPosition(index);
                TextLocation loc2 = _textEditor.ActiveTextAreaControl.Document.OffsetToPosition(index + lenght);

                _textEditor.ActiveTextAreaControl.Caret.Position = loc1;

                _textEditor.ActiveTextAreaControl.SelectionManager.SetSelection(loc1, loc2);

                _textEditor.ActiveTextAreaControl.ScrollTo(loc1.Line, loc1.Column);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Every change refolds and hands the whole buffer to the parser again.
        /// </summary>
        void DocumentDocumentChanged(object sender, DocumentEventArgs e)
        {
            // doc mod, set flat
            IsDirty = true;

            // update folding
            _textEditor.Document.FoldingManager.UpdateFoldings("", null);

            // kick off a new parse
            RequestParse();
        }

        private void EnableCodeCompletion()
        {
            // Only meta, ess, ctl and trx get completion. Other modes return before the key hook
            // is installed.
            if (Mode == "meta" )
            {
                _cc = new MetaCodeCompletion(Globals.Instance.ResourceLocator);
            }
            else if (Mode == "ess")
            {
                _cc = new EssentialCodeCompletion(Globals.Instance.ResourceLocator);
            }
            else if (Mode == "ctl" || Mode == "trx")
            {
                _cc = new TrxCodeCompletion(Globals.Instance.ResourceLocator);
            }
            else
            {
                return;
            }

            _textEditor.ActiveTextAreaControl.TextArea.KeyDown += (sender, e) =>
            {
                // "."
                if (e.KeyCode == Keys.OemPeriod || (e.Control && e.KeyCode == Keys.Space))
                {
                    // Ctrl+Space is suppressed so no space is inserted.
                    if (e.KeyCode == Keys.Space)
                    {
                        e.SuppressKeyPress = true;
                    }

                     // The raw key value is passed as the char, so Ctrl+Space passes 32.
                     ShowIntellisense((char)e.KeyValue);
                }
               
            };
        }

        private void ShowIntellisense(char ch)
        {
            // lazy initialize image list
            if (_projectService.CodeCompletionImageList == null )
            {
                _projectService.CodeCompletionImageList = new ImageList();
            }

            if (_cc != null)
            {
                _cc.ShowIntellisense(ch, FilePath, _textEditor, _projectService.CodeCompletionImageList as ImageList);
            }

        }

        void TsmCloseClick(object sender, EventArgs e)
        {
            _editSurface.CloseFile(FilePath);
        }

        void TsmCloseAllButThisClick(object sender, EventArgs e)
        {
            _editSurface.CloseAllButThis(FilePath);
        }

        void TsmCloseAllClick(object sender, EventArgs e)
        {
            _editSurface.CloseAll();
        }

        void DocumentWindowFormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing the form by any route, such as the dock tab's close button, also removes the
            // editor container.
            _editSurface.CloseEditorContainer(FilePath);
        }

        #region Copy/Paste

        public void Cut()
        {
            string selection = _textEditor.ActiveTextAreaControl.TextArea.SelectionManager.SelectedText;
            _textEditor.ActiveTextAreaControl.TextArea.SelectionManager.RemoveSelectedText();

            // The clipboard is cleared even when nothing was selected, so cutting with no
            // selection empties it.
            Clipboard.Clear();
            if (!string.IsNullOrEmpty(selection))
            {
                Clipboard.SetText(selection, TextDataFormat.UnicodeText);
            }
        }

        public void Copy()
        {
            string selection = _textEditor.ActiveTextAreaControl.TextArea.SelectionManager.SelectedText;

            // As with Cut, copying with no selection leaves the clipboard empty.
            Clipboard.Clear();
            if (!string.IsNullOrEmpty(selection))
            {
                Clipboard.SetText(selection, TextDataFormat.UnicodeText);
            }
        }

        public void Paste()
        {
            string clipTxt = Clipboard.GetText();
            TextAreaControl ac = _textEditor.ActiveTextAreaControl;

            if (ac.TextArea.SelectionManager.HasSomethingSelected)
            {
                // store pos
                TextLocation loc = ac.TextArea.SelectionManager.SelectionCollection[0].StartPosition;

                // remove selected
                ac.TextArea.SelectionManager.RemoveSelectedText();

                // resume at pos
                ac.TextArea.Caret.Position = loc;
                ac.TextArea.InsertString(clipTxt);
            }
            else 
                ac.TextArea.InsertString(clipTxt);
        }

        /// <summary>
        /// Selects the section of text associated with this model element ands jumps to it.
        /// </summary>
        /// <param name="modelElement">The model element.</param>
        public void SelectText(IModelElement modelElement)
        {
            try
            {
                // Spans are 1-based, while TextLocation is zero-based and takes the column first.
                // Span start (3,5) becomes TextLocation(4,2).
                SourceSpan span = TrimSelection(this._textEditor.Text, modelElement.Span);

                this._textEditor.ActiveTextAreaControl.TextArea.SelectionManager.SetSelection(
                    new TextLocation(span.Start.Column - 1, span.Start.Line - 1),
                    new TextLocation(span.End.Column - 1, span.End.Line - 1));

                this._textEditor.ActiveTextAreaControl.ScrollTo(span.Start.Line - 1, span.Start.Column - 1);
            }
            catch { /* bury exceptions generated by indexing past end of string etc.*/ }
        }

        /// <summary>
        /// Refines and trims the selection down to the significant content.
        /// </summary>
        /// <param name="textDocument">The text document in plain text.</param>
        /// <param name="sourceSpan">The content section of interest.</param>
        /// <returns>Source span with whitespace lead in or terminating characters removed.</returns>
        private SourceSpan TrimSelection(string textDocument, SourceSpan sourceSpan)
        {
            // The highlighted text keeps the '\r' of CRLF line ends, which is why both scans below
            // skip it.
            string highlighted = SelectSubString(textDocument, sourceSpan);
            
            int startLine = 0;
            int startCol = 0;
            int endLine = 0;

            // use document end col as fallback
            int endCol = sourceSpan.End.Column;

            for(int i = 0; i < highlighted.Length; i++)
            {
                char ch = highlighted[i];
                if (ch == ' ' || ch == '\t')
                {
                    startCol++;
                }
                else if (ch == '\r' || ch == '\n')
                {
                    startCol = 0;
                    startLine++;
                }
                else
                {
                    // found start of content
                    break;
                }
            }

            // This scan walks back over trailing blanks, counting each '\n' as one line to drop
            // from the end.
            for (int i = highlighted.Length - 1; i >= 0; --i)
            {
                char ch = highlighted [i];

                if (ch == ' ' || ch == '\t' || ch == '\r')
                {
                    continue;
                }

                if (ch == '\n')
                {
                    endLine++;
                    continue;
                }

                // see how many columns were back tracked over.
                endCol = CalculateEndCol(i, highlighted);

                break;
            }

            // if only one line calc add size of start line too.
            if (sourceSpan.Start.Line + startLine == sourceSpan.End.Line - endLine)
            {
                endCol += sourceSpan.Start.Column;
            }
            else
            {
                // offset first column onto beginning of line - looks better
                endCol += 1;
            }

            return new SourceSpan(
                new SourcePoint(sourceSpan.Start.Line + startLine, sourceSpan.Start.Column + startCol),
                new SourcePoint(sourceSpan.End.Line - endLine, endCol));
        }

        /// <summary>
        /// The text area control uses column counts that include folded text.
        /// Calculates an accurate as it appears column count for the current line.
        /// </summary>
        /// <param name="index">The index of the end.</param>
        /// <param name="selection">The selection.</param>
        /// <returns>The correct characters in a line count.</returns>
        private static int CalculateEndCol(int index, string selection)
        {
            // lineStart is the character after the last '\r' before index. For "ab\r\ncd" with
            // index 5 ('d'), lineStart is 3 and col starts at 3.
            int lineStart = selection.Substring(0, index).LastIndexOf('\r') + 1; // jump newline
            int col = (index - lineStart) + 1;

            // Each '\n' left in the line, such as the one after '\r', is removed from the count.
            // In the example this turns 3 into 2, the 1-based column of 'd'.
            if (lineStart > 0)
            {
                string currentLine = selection.Substring(lineStart, index - lineStart);
                // take any fold chars out of col count
                for (int i = 0; i < currentLine.Length; i++)
                {
                    if (currentLine[i] == '\n')
                    {
                        --col;
                    }
                }
            }

            return col;
        }

        /// <summary>
        /// Selects the sub string from the text block given the sourceSpan.
        /// </summary>
        /// <param name="textDocument">The text document.</param>
        /// <param name="sourceSpan">The source span.</param>
        /// <returns></returns>
        private string SelectSubString(string textDocument, SourceSpan sourceSpan)
        {
            // NOTE: Lines are counted 1-based - zero fails with IndexOutOfRange
            bool firstLine = true;
            string section = string.Empty;
            // Splitting on '\n' leaves '\r' at the end of each line, and the joins below put '\n'
            // back. For lines "abc", "defgh", "ijklm" and span (2,3)-(3,4), the result is
            // "fgh\nijk".
            string[] lines = textDocument.Split('\n');

            for (int i = sourceSpan.Start.Line - 1; i < sourceSpan.End.Line; i++)
            {
                if (firstLine)
                {
                    firstLine = false;
                    // select from span start to line end, or to the span end when it ends on this line
                    section = sourceSpan.Start.Line == sourceSpan.End.Line
                        ? lines[i].Substring(sourceSpan.Start.Column - 1, sourceSpan.End.Column - sourceSpan.Start.Column)
                        : lines[i].Substring(sourceSpan.Start.Column - 1);
                    continue;
                }

                if (i == sourceSpan.End.Line - 1)
                {
                    section = section + "\n" + lines[i].Substring(0, sourceSpan.End.Column - 1);
                }
                else
                {
                    section = section + "\n" + lines[i];
                }
            }
         
            return section;
        }
        #endregion
        #region Error Parsing

        private void RequestParse()
        {
            if (_parsingService != null)
            {
                // The whole buffer and this window go to the parser. This is skipped when the mode
                // has no parser.
                _parsingService.Parse(FilePath, _textEditor.Text, this);
            }
        }

        #endregion

	}
}
