/*
 * Keeps one StringBuilder per message source and shows the active source's buffer in the text box,
 * which the user picks from a toolbar combo. The buffers are created when the window loads, so
 * WriteLine and ActiveSource depend on Load having run. A write appends to its source's buffer and
 * redraws the text box only when that source is active. Switching sources first copies the text
 * box back into the outgoing buffer. A flag stops the combo's change handler from reacting when
 * the code itself moves the selection.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Essential.Core.Services;
using WeifenLuo.WinFormsUI.Docking;

namespace Essential.Editor.Services
{
	public partial class OutputWindow : ToolWindow, IOutputService
	{
		private bool _preventEventFlag;
		private EOutputMessageSource _activeSource;
		private readonly System.Collections.Generic.Dictionary<EOutputMessageSource, StringBuilder> _buffers = new System.Collections.Generic.Dictionary<EOutputMessageSource, StringBuilder>();
		private StringBuilder _sb = new StringBuilder();

		public OutputWindow()
		{
			InitializeComponent();
			// Falls back to Courier New when Consolas is not installed.
			txtOutput.Font = Globals.IsFontInstalled("Consolas") ? new Font("Consolas", 9.0f) : new Font("Courier New", 9.0f);
		}

		void OutputWindowLoad(object sender, EventArgs e)
		{
			Init();
		}

		private void Init()
		{
			// Each of the four sources gets an empty buffer; a source not registered here makes
			// the dictionary lookup in WriteLine throw.
			_buffers[EOutputMessageSource.Application] = new StringBuilder();
			_buffers[EOutputMessageSource.Build] = new StringBuilder();
			_buffers[EOutputMessageSource.FullValidation] = new StringBuilder();
			_buffers[EOutputMessageSource.Generation] = new StringBuilder();
			tscboBuffers.Items.Clear();
			tscboBuffers.Items.Add("Application");
			tscboBuffers.Items.Add("Errors & Warnings");
			tscboBuffers.Items.Add("Full Validation");
			tscboBuffers.Items.Add("Generation");
			tscboBuffers.SelectedIndex = SelectItemForCombo(EOutputMessageSource.Application);
			SetText(_buffers[EOutputMessageSource.Application].ToString());
			_activeSource = EOutputMessageSource.Application;
		}

		public EOutputMessageSource ActiveSource
		{
			get { return _activeSource; }
			set
			{
				if (_activeSource != value)
				{
					// Copies the visible text into the outgoing buffer, so whatever is in the box,
					// including typed text, is still there when the user switches back.
					_buffers[_activeSource] = new StringBuilder(txtOutput.Text);
					_activeSource = value;
					_sb = _buffers[value];
					SetText(_sb.ToString());
					// Suppresses TscboBuffersSelectedIndexChanged while the code moves the
					// selection, so the handler does not set ActiveSource a second time.
					_preventEventFlag = true;
					tscboBuffers.SelectedIndex = SelectItemForCombo(value);
					_preventEventFlag = false;
				}
			}
		}

		public new void Focus()
		{
			// ReSharper disable RedundantBaseQualifier
			base.Activate();
			// ReSharper restore RedundantBaseQualifier
		}

		public void WriteLine(EOutputMessageSource source, string data)
		{
			_sb = _buffers[source];
			// Each entry is prefixed with CRLF, so a buffer starts with an empty line; writing "a"
			// then "b" gives "\r\na\r\nb".
			_sb.AppendFormat("\r\n{0}", data);
			if (source == ActiveSource)
			{
				// The whole text box is replaced on every write to the active source.
				SetText(_sb.ToString());
			}
		}

		public void WriteLine(EOutputMessageSource source, string format, params object[] args)
		{
			WriteLine(source, string.Format(CultureInfo.InvariantCulture, format, args));
		}

		public void Clear()
		{
			_sb = new StringBuilder();
			SetText(string.Empty);
			// The active buffer is replaced rather than emptied, so other sources keep their text.
			_buffers[ActiveSource] = _sb;
		}

		public void ScrollToEnd()
		{
			// Placing a zero-length selection at TextLength and then calling ScrollToCaret brings
			// the last line into view.
			txtOutput.Select(txtOutput.TextLength, 0);
			txtOutput.ScrollToCaret();
		}

		/// <summary>
		/// Mono's TextBox fails when its text is replaced while some of it is selected, so the
		/// selection goes first.
		/// </summary>
		private void SetText(string text)
		{
			txtOutput.Select(0, 0);
			txtOutput.Text = text;
		}

		private void TscboBuffersSelectedIndexChanged(object sender, EventArgs e)
		{
			if (_preventEventFlag)
			{
				return;
			}

			// This text-to-source mapping is the inverse of SelectItemForCombo: item 0,
			// "Application", is Build and item 1, "Errors & Warnings", is Application.
			if (tscboBuffers.Text == "Errors & Warnings")
			{
				ActiveSource = EOutputMessageSource.Application;
				return;
			}

			if (tscboBuffers.Text == "Full Validation")
			{
				ActiveSource = EOutputMessageSource.FullValidation;
				return;
			}

			if (tscboBuffers.Text == "Generation")
			{
				ActiveSource = EOutputMessageSource.Generation;
				return;
			}

			if (tscboBuffers.Text == "Application")
			{
				ActiveSource = EOutputMessageSource.Build;
			}
		}

		private static int SelectItemForCombo(EOutputMessageSource value)
		{
			switch (value)
			{
				case EOutputMessageSource.Build:
					return 0;
				case EOutputMessageSource.Application:
					return 1;
				case EOutputMessageSource.FullValidation:
					return 2;
				case EOutputMessageSource.Generation:
					return 3;
				// Unknown values select item 0.
				default:
					return 0;
			}
		}

		void TsClearAllClick(object sender, EventArgs e)
		{
			Clear();
		}

		void TsToggleWordWrapClick(object sender, EventArgs e)
		{
			// CheckOnClick has already flipped Checked by the time Click fires, so the new state
			// is read directly.
			txtOutput.WordWrap = tsToggleWordWrap.Checked;
		}
	}
}
