/*
 * Collects parser errors and exceptions into a list view and marks error spans in a text editor.
 * OnError pairs each error with CurrentFileName and queues ReportError on the list view's UI
 * thread through BeginInvoke. ReportError adds a row of level, message, file, line and column, and
 * draws a red wave line when the error belongs to the editor's file. ShowError queues an exception
 * row the same way. Double-clicking a row moves the editor caret to the stored location, and Clear
 * removes all rows and markers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Essential.Core;
using Essential.Core.Services;
using Essential.Runtime;
using ICSharpCode.TextEditor.Document;

namespace Essential.Editor
{
	public class CustomErrorReporter : PegErrorReporter, IFileErrorReporter
	{
		private delegate void DelegateReportError(FileErrorInformation errorInformation);
		private delegate void DelegateReportException(Exception ex);
		private delegate void LvClearDelegate(ListView lv, string fileName);
		/// <summary>
		/// Assigning this through ListViewControl also subscribes the double-click handler.
		/// </summary>
		private ListView _listViewControl;

		public CustomErrorReporter(IOutputService outputService)
		{
			Output = outputService;
		}

		private IOutputService Output { get; set; }

		public string CurrentFileName { get; set; }

		public ListView ListViewControl
		{
			get { return _listViewControl; }
			set
			{
				_listViewControl = value;
				if (_listViewControl != null)
				{
					_listViewControl.MouseDoubleClick += ListViewControlMouseDoubleClick;
				}
			}
		}

		public ICSharpCode.TextEditor.TextEditorControl Editor { get; set; }

		public override void Clear()
		{
			base.Clear();
			// Passing null as the file name makes ListViewClear empty the whole list; BeginInvoke
			// runs it on the control's UI thread.
			ListViewControl.BeginInvoke(new LvClearDelegate(ListViewClear), ListViewControl, null);
			if (Editor != null)
			{
				Editor.Document.MarkerStrategy.RemoveAll(e => true);
				// The repaint is requested so that removed wave lines disappear from the screen.
				Editor.Document.RequestUpdate(new ICSharpCode.TextEditor.TextAreaUpdate(ICSharpCode.TextEditor.TextAreaUpdateType.WholeTextArea));
			}
		}

		/// <summary>
		/// With a file name, matching rows are collected first and removed afterwards, because
		/// removing items while enumerating lv.Items would break the enumeration.
		/// </summary>
		private static void ListViewClear(ListView lv, string fileName)
		{
			if (fileName == null)
			{
				lv.Items.Clear();
				return;
			}
			lv.SuspendLayout();
			var itemsToRemove = new List<ListViewItem>();
			foreach (ListViewItem e in lv.Items)
			{
				if (e.SubItems["FileName"].Equals(fileName))
				{
					itemsToRemove.Add(e);
				}
			}
			foreach (var e in itemsToRemove)
			{
				lv.Items.Remove(e);
			}
			lv.ResumeLayout();
		}

		protected override void OnError(ErrorInformation errorInformation)
		{
			// CurrentFileName is read now, so it must be set before parsing of that file reports
			// errors.
			var fei = new FileErrorInformation(errorInformation, CurrentFileName);
			try
			{
				// If BeginInvoke throws, the error is only logged and its row is lost.
				_listViewControl.BeginInvoke(new DelegateReportError(ReportError), fei);
			}
			catch (Exception e)
			{
				Logger.Log(e);
				Console.WriteLine(e);
			}
		}

		private void ReportError(FileErrorInformation errorInformation)
		{
			try
			{
				if (ListViewControl != null)
				{
					ListViewControl.SuspendLayout();
					// The level name serves as both row text and image key, so the list's image
					// list picks the icon by level.
					var lvi = new ListViewItem { Text = errorInformation.Level.ToString(), ImageKey = errorInformation.Level.ToString() };
					var args = new List<object>();
					if (errorInformation.Arguments != null && errorInformation.Arguments.Count > 0)
					{
						args.AddRange(errorInformation.Arguments);
					}
					var msg = errorInformation.Message;
					// For example, message "Expected {0}" with argument ";" gives "Expected ;". A
					// bad pattern such as "x {1}" with one argument throws FormatException, and
					// the fallback gives "x {1}" followed directly by the arguments joined with
					// spaces.
					if (args.Count > 0)
					{
						try
						{
							msg = string.Format(CultureInfo.InvariantCulture, errorInformation.Message, args.ToArray());
						}
						catch (FormatException)
						{
							msg = errorInformation.Message + string.Join(" ", args);
						}
					}
					lvi.SubItems.Add(msg);
					// The file column prefers the location's file and falls back to the file name
					// captured in OnError.
					if (errorInformation.Location.FileName == null)
					{
						lvi.SubItems.Add(Utils.GetFileName(errorInformation.SourceFileName));
					}
					else
					{
						lvi.SubItems.Add(Utils.GetFileName(errorInformation.Location.FileName));
					}
					lvi.SubItems.Add(errorInformation.Location.Span.Start.Line.ToString(CultureInfo.InvariantCulture));
					lvi.SubItems.Add(errorInformation.Location.Span.Start.Column.ToString(CultureInfo.InvariantCulture));
					// The tag keeps the error so that a double-click can recover its location.
					lvi.Tag = errorInformation;
					ListViewControl.Items.Add(lvi);

					// Line and column are 1-based, so zero means no position and no marker is
					// drawn. A marker goes only into the editor of the file that the error is in.
					if (Editor != null
						&& errorInformation.Location.Span.Start.Column != 0
						&& errorInformation.Location.Span.Start.Line != 0
						&& IsFileOfEditor(errorInformation.Location.FileName ?? errorInformation.SourceFileName))
					{
						var startOffset = Editor.Document.PositionToOffset(
							new ICSharpCode.TextEditor.TextLocation(
								errorInformation.Location.Span.Start.Column - 1,
								errorInformation.Location.Span.Start.Line - 1));
						var length = errorInformation.Location.Span.Length;
						Editor.Document.MarkerStrategy.AddMarker(
							new ICSharpCode.TextEditor.Document.TextMarker(
								startOffset,
								length,
								TextMarkerType.WaveLine,
								System.Drawing.Color.Red));
					}

					ListViewControl.ResumeLayout();
				}
			}
			catch (Exception e)
			{
				Logger.Log(e);
				Console.WriteLine("Error showing error: " + e);
			}
		}

		private bool IsFileOfEditor(string fileName)
		{
			// Only a hosting form that implements IEditorService has a file path. Full paths are
			// compared, so relative and absolute forms of one file match.
			var document = Editor.FindForm() as IEditorService;
			return document != null && fileName != null && Path.GetFullPath(document.FilePath) == Path.GetFullPath(fileName);
		}

		public void ShowError(Exception ex)
		{
			ListViewControl.BeginInvoke(new DelegateReportException(ReportException), ex);
			// Logging happens at once on the caller's thread, before the queued row is added.
			Logger.Log(ex);
		}

		private void ReportException(Exception ex)
		{
			if (ListViewControl != null)
			{
				var lvi = new ListViewItem { Text = "Exception" };
				lvi.SubItems.Add(ex.Message);
				lvi.SubItems.Add("");
				lvi.SubItems.Add("");
				lvi.SubItems.Add("");
				lvi.ToolTipText = ex.Message;
				ListViewControl.Items.Add(lvi);
				// Column 1 holds the message and is widened to fit it.
				ListViewControl.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
			}
			if (Output != null)
			{
				Output.WriteLine(EOutputMessageSource.Message, "Exception: {0}", ex.ToString());
			}
		}

		private void ListViewControlMouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (ListViewControl != null)
			{
				var hitInfo = _listViewControl.HitTest(e.Location);
				if (hitInfo.Item != null)
				{
					SourceLocation loc;
					// Rows added by ReportException have no tag, so neither cast succeeds.
					var ei = hitInfo.Item.Tag as ErrorInformation;
					if (ei != null && !(ei is FileErrorInformation))
					{
						loc = ei.Location;
					}
					else
					{
						var fei = hitInfo.Item.Tag as FileErrorInformation;
						if (fei != null)
						{
							loc = fei.Location;
						}
						else
						{
							// A row of an exception has no location.
							return;
						}
					}

					// Reported positions are 1-based while the caret is 0-based, hence the minus
					// one. The caret moves only in the editor of the error's file.
					if (loc != null && Editor != null && IsFileOfEditor(loc.FileName))
					{
						Editor.ActiveTextAreaControl.Caret.Line = loc.Span.Start.Line - 1;
						Editor.ActiveTextAreaControl.Caret.Column = loc.Span.Start.Column - 1;
						Editor.ActiveTextAreaControl.Caret.UpdateCaretPosition();
						Editor.Focus();
					}
				}
			}
		}
	}
}
