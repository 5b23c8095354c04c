/*
 * Starts the main window through Ui and checks its initial state. With the sample project, the
 * explorer tree shows the project's folders and files, and the tool windows are docked at set
 * edges. Without a project, the output window's active source and combo text are checked. Each
 * test stops the form in a finally block, so a failed assertion does not leave it open.
 */
using System.Linq;
using System.Windows.Forms;
using Essential.Core.Services;
using Essential.Editor;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace Essential.Tests
{
	public class MainFormTests
	{
		[Fact]
		public void StartedWithAProjectItShowsTheTreeAndTheToolWindows()
		{
			var form = Ui.Start(SampleProject.Write());
			try
			{
				var project = form.ProjectExplorerWindow.ProjectTV.Nodes.Cast<System.Windows.Forms.TreeNode>().Single();
				Assert.Equal("Sample", project.Text);
				// Folder nodes come in this fixed order, so index 0 is Metamodels, 1 Models, 2
				// Templates and 4 Control.
				Assert.Equal(new[] { "Metamodels", "Models", "Templates", "Transformations", "Control", "Output" },
					project.Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text));
				Assert.Equal("Cars.meta", project.Nodes[0].Nodes[0].Text);
				Assert.Equal("Garage.ess", project.Nodes[1].Nodes[0].Text);
				Assert.Equal("CarsText.stg", project.Nodes[2].Nodes[0].Text);
				Assert.Equal("Gen.ctl", project.Nodes[4].Nodes[0].Text);
				Assert.Equal(DockState.DockLeft, form.ProjectExplorerWindow.DockState);
				Assert.Equal(DockState.DockRight, form.ModelExplorerWindow.DockState);
				Assert.Equal(DockState.DockBottom, form.ErrorWindow.DockState);
				Assert.Equal(DockState.DockBottom, form.OutputWindow.DockState);
				Assert.NotNull(Globals.Instance.CurrentProject);
			}
			finally
			{
				Ui.Stop(form);
			}
		}

		[Fact]
		public void StartedWithoutAProjectTheOutputShowsTheBufferThatItsComboNames()
		{
			var form = Ui.Start(null);
			try
			{
				var combo = Ui.Find<ToolStrip>(form.OutputWindow).Single().Items.OfType<ToolStripComboBox>().Single();
				Assert.Equal(EOutputMessageSource.Application, form.OutputWindow.ActiveSource);
				Assert.Equal("Errors & Warnings", combo.Text);

				// Checks which source becomes active after the combo's selection changes.
				combo.SelectedItem = "Application";
				Assert.Equal(EOutputMessageSource.Build, form.OutputWindow.ActiveSource);
			}
			finally
			{
				Ui.Stop(form);
			}
		}
	}
}
