using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Essential.Editor;

namespace Essential.Tests
{
	/// <summary>
	/// Starts the main form as Program does and pumps its messages.
	/// </summary>
	internal static class Ui
	{
		public static MainForm Start(string projectFile)
		{
			var form = new MainForm(projectFile);
			form.Show();
			Pump(200);
			return form;
		}

		public static void Pump(int milliseconds = 100)
		{
			var end = DateTime.Now.AddMilliseconds(milliseconds);
			do
			{
				Application.DoEvents();
				Thread.Sleep(5);
			} while (DateTime.Now < end);
		}

		public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
		{
			var end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!condition())
			{
				if (DateTime.Now > end) return false;
				Pump(20);
			}
			return true;
		}

		/// <summary>
		/// Lets the background parses end, saves what was edited and closes the form.
		/// </summary>
		public static void Stop(MainForm form)
		{
			Pump(700);
			form.EditSurface.SaveAll();
			form.Close();
			form.Dispose();
			Pump(50);
		}

		/// <summary>
		/// A key pressed in a text area, as its KeyDown handlers see it.
		/// </summary>
		public static void PressKey(Control area, Keys keys)
		{
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(area, new object[] { new KeyEventArgs(keys) });
		}

		/// <summary>
		/// A double-click at a point of a control, as its MouseDoubleClick handlers see it.
		/// </summary>
		public static void DoubleClick(Control control, System.Drawing.Point at)
		{
			typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 2, at.X, at.Y, 0) });
		}

		/// <summary>
		/// Answers the next message boxes in turn, as a user's clicks would; gives their captions.
		/// </summary>
		public static List<string> Answer(params DialogResult[] results)
		{
			var captions = new List<string>();
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (sender, e) =>
			{
				var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && f.DialogResult == DialogResult.None);
				if (box == null) return;
				captions.Add(box.Text);
				box.DialogResult = results[captions.Count - 1];
				if (captions.Count == results.Length) timer.Dispose();
			};
			timer.Start();
			return captions;
		}

		public static IEnumerable<T> Find<T>(Control root) where T : Control
		{
			foreach (Control child in root.Controls)
			{
				if (child is T) yield return (T)child;
				foreach (var inner in Find<T>(child)) yield return inner;
			}
		}

		public static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
		{
			return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
		}
	}
}
