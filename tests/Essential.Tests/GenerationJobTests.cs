/*
 * Runs generation jobs the way a user does, by selecting a file in the project tree and clicking
 * an item of its context menu, then checks the files under the project's bin folder and the
 * generation output. With writes a sample project, optionally replacing some files' content,
 * starts a form on it and stops the form in a finally block so that a failed assertion still
 * closes it. Generation switches the output window to the generation source before reading its
 * single text box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Essential.Core.Services;
using Essential.Editor;
using Xunit;

namespace Essential.Tests
{
	public class GenerationJobTests
	{
		/// <summary>
		/// Selects a file's node in the project tree and clicks an item of its menu.
		/// </summary>
		private static void RunFromTree(MainForm form, string file, string menuItem)
		{
			// Only the visible tree view is searched, and Ui.All walks the nodes at every depth,
			// so the file name must occur exactly once.
			var tree = Ui.Find<TreeView>(form.ProjectExplorerWindow.ProjectTV).Single(t => t.Visible);
			tree.SelectedNode = Ui.All(tree.Nodes).Single(n => n.Text == file);
			// Context menu items are looked up by their Name key, such as tsApplyTransformation.
			form.ProjectExplorerWindow.ProjectTV.ContextMenuStrip.Items[menuItem].PerformClick();
			Ui.Pump();
		}

		private static string Generation(MainForm form)
		{
			form.OutputWindow.ActiveSource = EOutputMessageSource.Generation;
			return Ui.Find<TextBox>(form.OutputWindow).Single().Text;
		}

		private static void With(IDictionary<string, string> replace, Action<MainForm, string> job)
		{
			var project = SampleProject.Write(replace: replace);
			var form = Ui.Start(project);
			try
			{
				job(form, Path.Combine(Path.GetDirectoryName(project), "bin"));
			}
			finally
			{
				Ui.Stop(form);
			}
		}

		[Fact]
		public void ApplyTransformationWritesTheOutputAndTracesIt()
		{
			With(null, (form, bin) =>
			{
				RunFromTree(form, "Gen.ctl", "tsApplyTransformation");

				// The text is produced from the zoe model instance through the CarsText template,
				// and the output is placed in an electric subfolder.
				Assert.Equal("Car Zoe is red, wheels 16in, 17in.", File.ReadAllText(Path.Combine(bin, "electric", "Zoe.txt")));
				Assert.True(File.Exists(Path.Combine(bin, "site", "style.css")));
				Assert.Contains("Transformation Gen.Main completed.", Generation(form));
			});
		}

		[Fact]
		public void RuntimeFaultIsShownAndTheEditorGoesOn()
		{
			// The replaced code reads a property Car does not have. The fault shows only while
			// running, so the project still validates afterwards.
			var control = SampleProject.Control.Replace("CarsText.car(c); }\n      else", "c.Speed; }\n      else");
			With(new Dictionary<string, string> { { "Gen.ctl", control } }, (form, bin) =>
			{
				RunFromTree(form, "Gen.ctl", "tsApplyTransformation");

				Assert.Contains("error: Instance 'zoe' has no property 'Speed'", Generation(form));
				Assert.True(form.ProjectService.ValidateProject());
			});
		}

		[Theory]
		[InlineData("namespace Gen { transformation Main( }")]
		[InlineData("//Gen.ctl\n//Control file created by ann\n")]
		public void AControlFileThatDoesNotParseOrHoldsNoTransformationIsNoTransformation(string control)
		{
			With(new Dictionary<string, string> { { "Gen.ctl", control } }, (form, bin) =>
			{
				RunFromTree(form, "Gen.ctl", "tsApplyTransformation");

				Assert.Contains("Gen.ctl is not a valid transformation. Execution aborted!", Generation(form));
			});
		}

		[Fact]
		public void GenerateStructuresAndXmlFromTheTree()
		{
			With(null, (form, bin) =>
			{
				RunFromTree(form, "Cars.meta", "tsGenerateStructures");
				RunFromTree(form, "Garage.ess", "tsGenerateAsXML");

				Assert.Contains("public abstract class Vehicle", File.ReadAllText(Path.Combine(bin, "Cars.cs")));
				Assert.Contains("<Owner ref=\"ann\" />", File.ReadAllText(Path.Combine(bin, "Garage.xml")));
			});
		}

		[Fact]
		public void AFileWithErrorsIsReportedInsteadOfGenerated()
		{
			// zoe lacks its compulsory Name, so the XML job reports the error and writes no
			// Garage.xml.
			With(new Dictionary<string, string> { { "Garage.ess", "using Cars; namespace Garage { Car zoe { } }" } }, (form, bin) =>
			{
				RunFromTree(form, "Garage.ess", "tsGenerateAsXML");

				Assert.Contains("Missing compulsory property 'Name' in instance 'zoe'", Generation(form));
				Assert.False(File.Exists(Path.Combine(bin, "Garage.xml")));
			});
		}

		[Fact]
		public void TransformationContextForAnIdRunsIntoTheGivenFolder()
		{
			With(null, (form, bin) =>
			{
				var target = TestFiles.NewFolder();
				// The transformation is named by its qualified id and writes into the given folder
				// instead of bin.
				var context = form.ProjectService.GetTransformationContextForTrx(target, "Gen.Main");
				Assert.True(context.IsValid);
				context.Execute();
				Assert.True(File.Exists(Path.Combine(target, "electric", "Zoe.txt")));

				// An unknown id gives null and writes a not-found line to the generation output.
				Assert.Null(form.ProjectService.GetTransformationContextForTrx(target, "Gen.Nothing"));
				Assert.Contains("Transformation Gen.Nothing not found.", Generation(form));
			});
		}
	}
}
