/*
 * A modeless find dialog that searches across all project files. On first use, Step builds a
 * result set from the current criteria, then moves through it and asks the project service to open
 * each hit and select its text. Any change to the text or to either check box drops the result
 * set, so the next step searches again. When the user closes the form it is hidden rather than
 * disposed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Essential.Core.Services;

namespace Essential.Editor.FindText
{
	/// <summary>
	/// Find in project: steps through the hits of every project file, opening each one selected.
	/// </summary>
	internal class FindDialog : Form
	{
		private readonly IProjectManagerService _projectService;
		private readonly TextBox _text = new TextBox { Location = new Point(10, 10), Width = 300 };
		private readonly CheckBox _matchCase = new CheckBox { Text = "Match case", Location = new Point(10, 40), AutoSize = true };
		private readonly CheckBox _regex = new CheckBox { Text = "Regular expressions", Location = new Point(120, 40), AutoSize = true };
		private readonly Button _next = new Button { Text = "Find next", Location = new Point(10, 70), Width = 95 };
		private readonly Button _previous = new Button { Text = "Find previous", Location = new Point(110, 70), Width = 95 };
		private readonly Label _status = new Label { Location = new Point(10, 102), Width = 300, Height = 32 };
		private FindResultSet _results;

		public FindDialog(IProjectManagerService projectService)
		{
			_projectService = projectService;
			Text = "Find in project";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ClientSize = new Size(320, 140);
			StartPosition = FormStartPosition.CenterParent;
			Controls.AddRange(new Control[] { _text, _matchCase, _regex, _next, _previous, _status });
			AcceptButton = _next;
			// Setting _results to null is how a change of criteria is detected, because Step
			// searches only when it finds null.
			_text.TextChanged += (sender, e) => _results = null;
			_matchCase.CheckedChanged += (sender, e) => _results = null;
			_regex.CheckedChanged += (sender, e) => _results = null;
			_next.Click += (sender, e) => Step(true);
			_previous.Click += (sender, e) => Step(false);
		}

		/// <summary>
		/// Searches again when the criteria changed, then opens the next or previous hit.
		/// </summary>
		internal void Step(bool forward)
		{
			if (_results == null)
			{
				var criteria = new FindCriteria { SearchString = _text.Text, MatchCase = _matchCase.Checked, EnableRegularExpressions = _regex.Checked };
				try
				{
					// An ArgumentException from FindText is treated as a bad pattern. The status
					// shows the message and _results stays null, so the next click searches again.
					_results = criteria.FindText(_projectService);
				}
				catch (ArgumentException ex)
				{
					_status.Text = "Invalid regular expression: " + ex.Message;
					return;
				}
				// A new search stepped backwards starts from the last hit rather than the first.
				if (!forward) _results.ResetPositionToLast();
			}
			var hit = forward ? _results.MoveNext() : _results.MovePrevious();
			// Null means there are no more hits in this direction. The result set is kept, so the
			// other button can still step through it.
			if (hit == null)
			{
				_status.Text = "No more occurrences of '" + _text.Text + "'.";
				return;
			}
			_status.Text = hit.File;
			_projectService.OpenFileAndSelect(hit.File, hit.Index, hit.Length);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// the user's close hides it, so it stays registered with the edit surface
			if (e.CloseReason == CloseReason.UserClosing && Visible)
			{
				// Cancelling the close and hiding the form keeps the instance alive. ShowFind in
				// the main form can then reuse it with its criteria and results intact.
				e.Cancel = true;
				Hide();
			}
			base.OnFormClosing(e);
		}
	}
}
