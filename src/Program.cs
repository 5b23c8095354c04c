using System;
using System.Windows.Forms;

namespace Essential.Editor
{
	internal static class Program
	{
		/// <summary>
		/// Starts the editor; an optional first argument names a project (.essprj) to open.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			Application.ThreadException += (sender, e) => MainForm.ShowException(e.Exception);
			Application.Run(new MainForm(args.Length > 0 ? args[0] : null));
		}
	}
}
