// Stand-in for the ICSharpCode text editor library (no registry here serves it): the document
// model, markers, folding and editor settings that the Essential editor uses.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ICSharpCode.TextEditor.Document
{
	public interface ISegment
	{
		int Offset { get; }

		int Length { get; }
	}

	/// <summary>
	/// A line without its line break.
	/// </summary>
	public class LineSegment : ISegment
	{
		public LineSegment(int offset, int length)
		{
			Offset = offset;
			Length = length;
		}

		public int Offset { get; private set; }

		public int Length { get; private set; }
	}

	public class DocumentEventArgs : EventArgs
	{
		/// <summary>
		/// The document argument is ignored in this stub, so these arguments carry nothing, unlike
		/// the library's, which hold the document and the changed offset, length and text.
		/// </summary>
		public DocumentEventArgs(IDocument document)
		{
		}
	}

	public interface IDocument
	{
		event EventHandler<DocumentEventArgs> DocumentChanged;

		int TextLength { get; }

		int TotalNumberOfLines { get; }

		FoldingManager FoldingManager { get; }

		MarkerStrategy MarkerStrategy { get; }

		string GetText(int offset, int length);

		string GetText(ISegment segment);

		LineSegment GetLineSegment(int line);

		TextLocation OffsetToPosition(int offset);

		int PositionToOffset(TextLocation position);

		void RequestUpdate(TextAreaUpdate update);
	}

	/// <summary>
	/// The text of a text area; offsets are the text area's character indices, line breaks
	/// (CR LF or LF) included.
	/// </summary>
	internal class DefaultDocument : IDocument
	{
		private readonly TextArea _textArea;
		private string _text = string.Empty;
		private List<int> _lineStarts = new List<int> { 0 };

		public DefaultDocument(TextArea textArea)
		{
			_textArea = textArea;
			FoldingManager = new FoldingManager(this);
			MarkerStrategy = new MarkerStrategy();
		}

		public event EventHandler<DocumentEventArgs> DocumentChanged;

		public FoldingManager FoldingManager { get; private set; }

		public MarkerStrategy MarkerStrategy { get; private set; }

		public string Text
		{
			get { return _text; }
		}

		/// <summary>
		/// Takes the text area's new text and tells the listeners.
		/// </summary>
		internal void TextAreaChanged(string text)
		{
			_text = text;
			var starts = new List<int> { 0 };
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '\n') starts.Add(i + 1);
			}
			_lineStarts = starts;
			if (DocumentChanged != null) DocumentChanged(this, new DocumentEventArgs(this));
		}

		public int TextLength
		{
			get { return _text.Length; }
		}

		public int TotalNumberOfLines
		{
			get { return _lineStarts.Count; }
		}

		public string GetText(int offset, int length)
		{
			return _text.Substring(offset, length);
		}

		public string GetText(ISegment segment)
		{
			return GetText(segment.Offset, segment.Length);
		}

		public LineSegment GetLineSegment(int line)
		{
			int start = _lineStarts[line];
			int end = line + 1 < _lineStarts.Count ? _lineStarts[line + 1] - 1 : _text.Length;
			if (end > start && _text[end - 1] == '\r' && line + 1 < _lineStarts.Count) end--;
			return new LineSegment(start, end - start);
		}

		public TextLocation OffsetToPosition(int offset)
		{
			offset = Math.Max(0, Math.Min(offset, _text.Length));
			int line = _lineStarts.BinarySearch(offset);
			if (line < 0) line = ~line - 1;
			return new TextLocation(offset - _lineStarts[line], line);
		}

		public int PositionToOffset(TextLocation position)
		{
			int line = Math.Max(0, Math.Min(position.Line, _lineStarts.Count - 1));
			var segment = GetLineSegment(line);
			return segment.Offset + Math.Max(0, Math.Min(position.Column, segment.Length));
		}

		public void Replace(int offset, int length, string text)
		{
			_textArea.ReplaceRange(offset, length, text);
		}

		/// <summary>
		/// Starts a repaint through the text area's timer whatever the update asks for, whereas the
		/// library only queues the request and draws it when CommitUpdate is called.
		/// </summary>
		public void RequestUpdate(TextAreaUpdate update)
		{
			_textArea.RequestRepaint();
		}
	}

	/// <summary>
	/// Wave lines are the only kind in this stub; the library also has other kinds of marker, such
	/// as solid blocks and underlines.
	/// </summary>
	public enum TextMarkerType
	{
		WaveLine
	}

	public class TextMarker : ISegment
	{
		public TextMarker(int offset, int length, TextMarkerType textMarkerType, Color color)
		{
			Offset = offset;
			Length = length;
			TextMarkerType = textMarkerType;
			Color = color;
		}

		public int Offset { get; private set; }

		public int Length { get; private set; }

		public TextMarkerType TextMarkerType { get; private set; }

		public Color Color { get; private set; }
	}

	/// <summary>
	/// The markers drawn over the text: a wave line shows as an underline in its colour.
	/// </summary>
	public class MarkerStrategy
	{
		private readonly List<TextMarker> _markers = new List<TextMarker>();

		internal event EventHandler MarkerAdded;

		public void AddMarker(TextMarker marker)
		{
			lock (_markers)
			{
				_markers.Add(marker);
			}
			if (MarkerAdded != null) MarkerAdded(this, EventArgs.Empty);
		}

		public void RemoveAll(Predicate<TextMarker> match)
		{
			lock (_markers)
			{
				_markers.RemoveAll(match);
			}
		}

		internal List<TextMarker> TextMarker
		{
			get
			{
				lock (_markers)
				{
					return new List<TextMarker>(_markers);
				}
			}
		}
	}

	public class FoldMarker
	{
		public FoldMarker(IDocument document, int startLine, int startColumn, int endLine, int endColumn)
		{
			StartLine = startLine;
			StartColumn = startColumn;
			EndLine = endLine;
			EndColumn = endColumn;
		}

		public int StartLine { get; private set; }

		public int StartColumn { get; private set; }

		public int EndLine { get; private set; }

		public int EndColumn { get; private set; }
	}

	public interface IFoldingStrategy
	{
		List<FoldMarker> GenerateFoldMarkers(IDocument document, string fileName, object parseInformation);
	}

	public class FoldingManager
	{
		private readonly IDocument _document;

		public FoldingManager(IDocument document)
		{
			_document = document;
			FoldMarker = new List<FoldMarker>();
		}

		public IFoldingStrategy FoldingStrategy { get; set; }

		public List<FoldMarker> FoldMarker { get; private set; }

		internal event EventHandler FoldingsChanged;

		public void UpdateFoldings(string fileName, object parseInfo)
		{
			FoldMarker = FoldingStrategy == null
				? new List<FoldMarker>()
				: FoldingStrategy.GenerateFoldMarkers(_document, fileName, parseInfo) ?? new List<FoldMarker>();
			if (FoldingsChanged != null) FoldingsChanged(this, EventArgs.Empty);
		}
	}

	public enum IndentStyle
	{
		None,
		Auto
	}

	public interface ITextEditorProperties
	{
		Font Font { get; set; }

		bool ShowEOLMarker { get; set; }

		bool ShowHorizontalRuler { get; set; }

		bool ShowMatchingBracket { get; set; }

		bool ShowVerticalRuler { get; set; }

		int TabIndent { get; set; }

		IndentStyle IndentStyle { get; set; }

		int IndentationSize { get; set; }

		bool AutoInsertCurlyBracket { get; set; }

		bool EnableFolding { get; set; }
	}

	/// <summary>
	/// Settings of one editor; the font applies to its text area at once.
	/// </summary>
	internal class DefaultTextEditorProperties : ITextEditorProperties
	{
		private readonly TextArea _textArea;

		public DefaultTextEditorProperties(TextArea textArea)
		{
			_textArea = textArea;
		}

		public Font Font
		{
			get { return _textArea.Font; }
			set { _textArea.Font = value; }
		}

		/// <summary>
		/// Apart from Font, these settings are only kept as given in this stub, whereas in the
		/// library they change how the text area draws, indents and folds.
		/// </summary>
		public bool ShowEOLMarker { get; set; }

		public bool ShowHorizontalRuler { get; set; }

		public bool ShowMatchingBracket { get; set; }

		public bool ShowVerticalRuler { get; set; }

		public int TabIndent { get; set; }

		public IndentStyle IndentStyle { get; set; }

		public int IndentationSize { get; set; }

		public bool AutoInsertCurlyBracket { get; set; }

		public bool EnableFolding { get; set; }
	}
}
