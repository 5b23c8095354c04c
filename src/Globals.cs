using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Essential.Core.Services;
using Essential.Model.Project;
using Essential.Runtime;

namespace Essential.Editor
{
	/// <summary>
	/// What the editor's parts share: the open project, the resource locator and the edit surface.
	/// </summary>
	public class Globals
	{
		private static readonly Globals TheInstance = new Globals();
		private EssentialProject _currentProject;

		public static Globals Instance
		{
			get { return TheInstance; }
		}

		public ResourceLocator ResourceLocator { get; set; }

		/// <summary>
		/// Setting the project hands it to the resource locator.
		/// </summary>
		public EssentialProject CurrentProject
		{
			get { return _currentProject; }
			set
			{
				_currentProject = value;
				if (ResourceLocator != null) ResourceLocator.Project = value;
			}
		}

		public IEditSurfaceService EditSurfaceService { get; set; }

		public static bool IsFontInstalled(string name)
		{
			return FontFamily.Families.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public static string AppPath
		{
			get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
		}

		/// <summary>
		/// The folder of the highlighting modes, beside the program.
		/// </summary>
		public static string EditorModesPath
		{
			get { return Path.Combine(AppPath, "Modes"); }
		}
	}
}
