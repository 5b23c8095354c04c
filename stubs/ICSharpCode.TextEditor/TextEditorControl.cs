// Stand-in for the ICSharpCode text editor library (no registry here serves it): the editor
// control, its text area (a RichTextBox), caret and selection.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ICSharpCode.TextEditor.Document;

namespace ICSharpCode.TextEditor
{
	/// <summary>
	/// A 0-based column and line.
	/// </summary>
	public struct TextLocation
	{
		public TextLocation(int column, int line)
			: this()
		{
			Column = column;
			Line = line;
		}

		public int Column { get; set; }

		public int Line { get; set; }
	}

	public enum TextAreaUpdateType
	{
		WholeTextArea
	}

	/// <summary>
	/// A request to paint the text area again.
	/// </summary>
	public class TextAreaUpdate
	{
		public TextAreaUpdate(TextAreaUpdateType type)
		{
		}
	}

	public interface ISelection
	{
		TextLocation StartPosition { get; }
	}

	internal class DefaultSelection : ISelection
	{
		public TextLocation StartPosition { get; set; }
	}

	public class Caret
	{
		private readonly TextArea _textArea;

		internal Caret(TextArea textArea)
		{
			_textArea = textArea;
		}

		public int Offset
		{
			get { return _textArea.SelectionStart; }
		}

		public TextLocation Position
		{
			get { return _textArea.Document.OffsetToPosition(Offset); }
			set
			{
				// a caret put at either end of the selection keeps it
				int offset = _textArea.Document.PositionToOffset(value);
				int start = _textArea.SelectionStart;
				if (offset != start && offset != start + _textArea.SelectedLength) _textArea.Select(offset, 0);
			}
		}

		public int Line
		{
			get { return Position.Line; }
			set { Position = new TextLocation(Column, value); }
		}

		public int Column
		{
			get { return Position.Column; }
			set { Position = new TextLocation(value, Line); }
		}

		public void UpdateCaretPosition()
		{
			_textArea.ScrollToCaret();
		}
	}

	public class SelectionManager
	{
		private readonly TextArea _textArea;

		internal SelectionManager(TextArea textArea)
		{
			_textArea = textArea;
		}

		public bool HasSomethingSelected
		{
			get { return _textArea.SelectedLength > 0; }
		}

		public string SelectedText
		{
			get { return HasSomethingSelected ? _textArea.Document.GetText(_textArea.SelectionStart, _textArea.SelectedLength) : string.Empty; }
		}

		public List<ISelection> SelectionCollection
		{
			get
			{
				var list = new List<ISelection>();
				if (HasSomethingSelected)
				{
					var document = _textArea.Document;
					list.Add(new DefaultSelection { StartPosition = document.OffsetToPosition(_textArea.SelectionStart) });
				}
				return list;
			}
		}

		public void SetSelection(TextLocation start, TextLocation end)
		{
			int from = _textArea.Document.PositionToOffset(start);
			int to = _textArea.Document.PositionToOffset(end);
			_textArea.Select(Math.Min(from, to), Math.Abs(to - from));
		}

		public void RemoveSelectedText()
		{
			if (HasSomethingSelected)
			{
				_textArea.ReplaceRange(_textArea.SelectionStart, _textArea.SelectedLength, string.Empty);
			}
		}
	}

	/// <summary>
	/// The typing surface. Its text is the document; after each change the syntax mode's colours
	/// and the markers are painted again.
	/// </summary>
	public class TextArea : RichTextBox
	{
		private readonly DefaultDocument _document;
		private readonly Timer _repaintTimer = new Timer { Interval = 150 };
		private bool _painting;

		internal TextArea()
		{
			_document = new DefaultDocument(this);
			Caret = new Caret(this);
			SelectionManager = new SelectionManager(this);
			AcceptsTab = true;
			WordWrap = false;
			DetectUrls = false;
			HideSelection = false;
			BorderStyle = BorderStyle.None;
			_repaintTimer.Tick += (s, e) =>
			{
				_repaintTimer.Stop();
				Colorize();
			};
			_document.MarkerStrategy.MarkerAdded += (s, e) => RequestRepaint();
		}

		public Caret Caret { get; private set; }

		public IDocument Document
		{
			get { return _document; }
		}

		public SelectionManager SelectionManager { get; private set; }

		internal SyntaxMode Mode { get; set; }

		/// <summary>
		/// The selection's length in characters of the text (mono's SelectionLength counts line
		/// breaks differently).
		/// </summary>
		internal int SelectedLength
		{
			get { return SelectedText.Length; }
		}

		/// <summary>
		/// Inserts at the caret, in place of the selection; the caret ends after the text.
		/// </summary>
		public void InsertString(string text)
		{
			ReplaceRange(SelectionStart, SelectedLength, text);
		}

		public void InsertChar(char ch)
		{
			if (ch != '\0') InsertString(ch.ToString());
		}

		internal void ReplaceRange(int offset, int length, string text)
		{
			Select(offset, length);
			SelectedText = text;
			Select(offset + text.Length, 0);
		}

		/// <summary>
		/// Colouring is no change of the text: listeners hear only of edits, after the document
		/// has taken them.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			if (_painting) return;
			_document.TextAreaChanged(Text);
			RequestRepaint();
			base.OnTextChanged(e);
		}

		/// <summary>
		/// Paints colours and markers soon, on the text area's thread.
		/// </summary>
		internal void RequestRepaint()
		{
			if (!IsHandleCreated)
			{
				return;
			}
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(RequestRepaint));
				return;
			}
			_repaintTimer.Stop();
			_repaintTimer.Start();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			RequestRepaint();
		}

		internal void Colorize()
		{
			if (_painting) return;
			_painting = true;
			int start = SelectionStart, length = SelectedLength;
			try
			{
				var text = _document.Text;
				SelectAll();
				SelectionColor = ForeColor;
				SelectionFont = Font;
				if (Mode != null)
				{
					foreach (var range in Mode.Colorize(text))
					{
						Select(range.Item1, range.Item2);
						SelectionColor = range.Item3;
					}
				}
				foreach (var marker in _document.MarkerStrategy.TextMarker)
				{
					if (marker.Offset < 0 || marker.Offset >= text.Length) continue;
					Select(marker.Offset, Math.Max(1, Math.Min(marker.Length, text.Length - marker.Offset)));
					SelectionColor = marker.Color;
					SelectionFont = new Font(Font, FontStyle.Underline);
				}
			}
			finally
			{
				Select(start, length);
				_painting = false;
			}
		}
	}

	/// <summary>
	/// The narrow margin left of the text: a box at the first line of each fold region and a line
	/// down to its last line. Regions are shown, not collapsed.
	/// </summary>
	internal class FoldMargin : Control
	{
		private readonly TextArea _textArea;

		public FoldMargin(TextArea textArea)
		{
			_textArea = textArea;
			Width = 14;
			BackColor = SystemColors.Window;
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
			textArea.Document.FoldingManager.FoldingsChanged += (s, e) => Invalidate();
			textArea.VScroll += (s, e) => Invalidate();
			textArea.Resize += (s, e) => Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int lineHeight = _textArea.Font.Height, middle = Width / 2;
			var folds = _textArea.Document.FoldingManager.FoldMarker;
			using (var pen = new Pen(SystemColors.GrayText))
			{
				// the lines first, so that the boxes of inner regions lie over the outer lines
				foreach (var fold in folds)
				{
					int bottom = LineTop(fold.EndLine) + lineHeight / 2;
					e.Graphics.DrawLine(pen, middle, LineTop(fold.StartLine) + lineHeight / 2, middle, bottom);
					e.Graphics.DrawLine(pen, middle, bottom, Width - 2, bottom);
				}
				foreach (var fold in folds)
				{
					var box = new Rectangle(middle - 4, LineTop(fold.StartLine) + (lineHeight - 8) / 2, 8, 8);
					e.Graphics.FillRectangle(SystemBrushes.Window, box);
					e.Graphics.DrawRectangle(pen, box);
					e.Graphics.DrawLine(pen, box.Left + 2, box.Top + 4, box.Right - 2, box.Top + 4);
				}
			}
		}

		private int LineTop(int line)
		{
			return _textArea.GetPositionFromCharIndex(_textArea.Document.PositionToOffset(new TextLocation(0, line))).Y;
		}
	}

	public class TextAreaControl : Panel
	{
		internal TextAreaControl()
		{
			TextArea = new TextArea { Dock = DockStyle.Fill };
			Controls.Add(TextArea);
			Controls.Add(new FoldMargin(TextArea) { Dock = DockStyle.Left });
		}

		public TextArea TextArea { get; private set; }

		public Caret Caret
		{
			get { return TextArea.Caret; }
		}

		public IDocument Document
		{
			get { return TextArea.Document; }
		}

		public SelectionManager SelectionManager
		{
			get { return TextArea.SelectionManager; }
		}

		/// <summary>
		/// Brings a line into view and keeps the selection.
		/// </summary>
		public void ScrollTo(int line, int column)
		{
			int start = TextArea.SelectionStart, length = TextArea.SelectedLength;
			TextArea.Select(Document.PositionToOffset(new TextLocation(column, line)), 0);
			TextArea.ScrollToCaret();
			TextArea.Select(start, length);
		}
	}

	public class TextEditorControl : UserControl
	{
		public TextEditorControl()
		{
			ActiveTextAreaControl = new TextAreaControl { Dock = DockStyle.Fill };
			Controls.Add(ActiveTextAreaControl);
			TextEditorProperties = new DefaultTextEditorProperties(ActiveTextAreaControl.TextArea);
		}

		public TextAreaControl ActiveTextAreaControl { get; private set; }

		public ITextEditorProperties TextEditorProperties { get; private set; }

		public IDocument Document
		{
			get { return ActiveTextAreaControl.TextArea.Document; }
		}

		public override string Text
		{
			get { return ActiveTextAreaControl.TextArea.Text; }
			set { ActiveTextAreaControl.TextArea.Text = value; }
		}

		public bool IsReadOnly
		{
			get { return ActiveTextAreaControl.TextArea.ReadOnly; }
			set { ActiveTextAreaControl.TextArea.ReadOnly = value; }
		}

		public void SetHighlighting(string name)
		{
			ActiveTextAreaControl.TextArea.Mode = HighlightingManager.Manager.FindMode(name);
			ActiveTextAreaControl.TextArea.RequestRepaint();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			ActiveTextAreaControl.TextArea.Focus();
		}
	}
}
