using WeifenLuo.WinFormsUI.Docking;

namespace Essential.Editor.Services
{
	/// <summary>
	/// Base of the tool windows: they dock at the sides and hide when closed, so the View menu
	/// can show them again.
	/// </summary>
	public class ToolWindow : DockContent
	{
		public ToolWindow()
		{
			HideOnClose = true;
			DockAreas = DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom | DockAreas.Float | DockAreas.Document;
		}
	}
}
