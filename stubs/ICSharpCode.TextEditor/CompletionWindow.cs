// Stand-in for the ICSharpCode text editor library (no registry here serves it): the completion
// list shown at the caret.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ICSharpCode.TextEditor.Gui.CompletionWindow
{
	public interface ICompletionData
	{
		int ImageIndex { get; }

		string Text { get; }

		string Description { get; }

		double Priority { get; }

		bool InsertAction(TextArea textArea, char ch);
	}

	public enum CompletionDataProviderKeyResult
	{
		/// <summary>The key is typed and narrows the list.</summary>
		NormalKey,
		/// <summary>The key inserts the selected item.</summary>
		InsertionKey,
		/// <summary>The key closes the list and is typed.</summary>
		BeforeStartKey
	}

	public interface ICompletionDataProvider
	{
		ImageList ImageList { get; }

		string PreSelection { get; }

		int DefaultIndex { get; }

		CompletionDataProviderKeyResult ProcessKey(char key);

		bool InsertAction(ICompletionData data, TextArea textArea, int insertionOffset, char key);

		ICompletionData[] GenerateCompletionData(string fileName, TextArea textArea, char charTyped);
	}

	/// <summary>
	/// A list over the editor at the caret. The editor keeps the focus: typing narrows the list to
	/// the items that start with the typed word (case counts) and closes it when none does, Up and
	/// Down choose, Enter, Tab, a double-click or an insertion key insert, Escape or
	/// leaving the editor closes it.
	/// </summary>
	public class CodeCompletionWindow : ListBox
	{
		private readonly TextEditorControl _control;
		private readonly TextArea _textArea;
		private readonly ICompletionDataProvider _provider;
		private readonly ICompletionData[] _data;
		private readonly int _openOffset;
		private bool _openingKey = true;
		private bool _closed;

		public event EventHandler Closed;

		private CodeCompletionWindow(TextEditorControl control, ICompletionDataProvider provider, ICompletionData[] data)
		{
			SetStyle(ControlStyles.Selectable, false);
			_control = control;
			_textArea = control.ActiveTextAreaControl.TextArea;
			_provider = provider;
			_data = data.OrderBy(d => d.Text, StringComparer.OrdinalIgnoreCase).ToArray();
			_openOffset = _textArea.SelectionStart;
			IntegralHeight = false;
			Font = _textArea.Font;
			Filter(string.Empty);
			if (provider.DefaultIndex >= 0 && provider.DefaultIndex < Items.Count) SelectedIndex = provider.DefaultIndex;
			_textArea.KeyDown += TextAreaKeyDown;
			_textArea.KeyPress += TextAreaKeyPress;
			_textArea.TextChanged += TextAreaTextChanged;
			_textArea.LostFocus += TextAreaLostFocus;
			MouseDoubleClick += (s, e) => Insert('\0');
		}

		/// <summary>
		/// Null when the provider has nothing to offer here.
		/// </summary>
		public static CodeCompletionWindow ShowCompletionWindow(Form parent, TextEditorControl control, string fileName,
			ICompletionDataProvider provider, char firstChar, bool showDeclarationWindow, bool fixedListViewWidth)
		{
			var data = provider.GenerateCompletionData(fileName, control.ActiveTextAreaControl.TextArea, firstChar);
			if (data == null || data.Length == 0) return null;
			var window = new CodeCompletionWindow(control, provider, data);
			window.Place();
			return window;
		}

		private void Place()
		{
			var caret = _textArea.GetPositionFromCharIndex(_openOffset);
			var origin = _control.PointToClient(_textArea.PointToScreen(caret));
			int lineHeight = _textArea.Font.Height + 2;
			Size = new Size(260, Math.Min(10, Math.Max(1, Items.Count)) * ItemHeight + 4);
			int top = origin.Y + lineHeight;
			if (top + Height > _control.ClientSize.Height) top = Math.Max(0, origin.Y - Height);
			Location = new Point(Math.Max(0, Math.Min(origin.X, _control.ClientSize.Width - Width)), top);
			_control.Controls.Add(this);
			BringToFront();
		}

		private void Filter(string prefix)
		{
			Items.Clear();
			foreach (var item in _data.Where(d => d.Text.StartsWith(prefix, StringComparison.Ordinal)))
			{
				Items.Add(new Entry(item));
			}
			if (Items.Count > 0) SelectedIndex = 0;
		}

		/// <summary>
		/// The word typed since the list opened, without the character that opened it.
		/// </summary>
		private string Typed()
		{
			int caret = _textArea.SelectionStart;
			if (caret < _openOffset) return null;
			var text = _textArea.Document.GetText(_openOffset, caret - _openOffset);
			return text.TrimStart(new[] { '.', ' ' });
		}

		private void TextAreaTextChanged(object sender, EventArgs e)
		{
			var typed = Typed();
			if (typed == null)
			{
				Close();
				return;
			}
			Filter(typed);
			if (Items.Count == 0) Close();
		}

		private void TextAreaKeyDown(object sender, KeyEventArgs e)
		{
			_openingKey = false;
			switch (e.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.PageUp:
				case Keys.PageDown:
					int step = e.KeyCode == Keys.Up ? -1 : e.KeyCode == Keys.Down ? 1 : e.KeyCode == Keys.PageUp ? -10 : 10;
					if (Items.Count > 0) SelectedIndex = Math.Max(0, Math.Min(Items.Count - 1, SelectedIndex + step));
					e.SuppressKeyPress = true;
					break;
				case Keys.Enter:
				case Keys.Tab:
					e.SuppressKeyPress = true;
					Insert('\0');
					break;
				case Keys.Escape:
					e.SuppressKeyPress = true;
					Close();
					break;
			}
		}

		private void TextAreaKeyPress(object sender, KeyPressEventArgs e)
		{
			// the character of the key that opened the list is typed as it is
			if (_openingKey)
			{
				_openingKey = false;
				return;
			}
			if (char.IsControl(e.KeyChar)) return;
			switch (_provider.ProcessKey(e.KeyChar))
			{
				case CompletionDataProviderKeyResult.InsertionKey:
					e.Handled = true;
					Insert(e.KeyChar);
					break;
				case CompletionDataProviderKeyResult.BeforeStartKey:
					Close();
					break;
			}
		}

		private void TextAreaLostFocus(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Takes back the word typed since the list opened (the opening character stays) and lets
		/// the provider insert the item at its start; a selection still held is left for the
		/// insertion to replace.
		/// </summary>
		private void Insert(char key)
		{
			var entry = SelectedItem as Entry;
			int caret = _textArea.SelectionStart;
			var typed = Typed() ?? string.Empty;
			Close();
			if (entry == null) return;
			int start = caret - typed.Length;
			if (typed.Length > 0) _textArea.ReplaceRange(start, typed.Length, string.Empty);
			_provider.InsertAction(entry.Data, _textArea, start + 1, key);
		}

		private void Close()
		{
			if (_closed) return;
			_closed = true;
			_textArea.KeyDown -= TextAreaKeyDown;
			_textArea.KeyPress -= TextAreaKeyPress;
			_textArea.TextChanged -= TextAreaTextChanged;
			_textArea.LostFocus -= TextAreaLostFocus;
			if (Parent != null) Parent.Controls.Remove(this);
			if (Closed != null) Closed(this, EventArgs.Empty);
		}

		private class Entry
		{
			public readonly ICompletionData Data;

			public Entry(ICompletionData data)
			{
				Data = data;
			}

			public override string ToString()
			{
				return Data.Text;
			}
		}
	}
}
