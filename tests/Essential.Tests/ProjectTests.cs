/*
 * Checks that a project saved with XmlSerializationHelper loads back through
 * EssentialLoader.LoadAndIndex with its name, author, file list and properties. It also checks
 * that a bare project file without properties loads with an empty file list. The last test covers
 * how PegErrorReporter counts errors and warnings, passes each one to OnError, and resets its
 * counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Essential.Core;
using Essential.Model;
using Essential.Model.Project;
using Xunit;
using File = Essential.Model.Project.File;

namespace Essential.Tests
{
	public class ProjectTests
	{
		[Fact]
		public void SavedProjectLoadsBackWithItsValues()
		{
			var dir = TestFiles.NewFolder();
			var path = Path.Combine(dir, "Demo.essprj");
			// Content, and Property below, are set before the file list and SaveProperty fill
			// them.
			var project = new EssentialProject { Name = "Demo", Author = "ann", LastChange = DateTime.Now, Content = new Content() };
			project.Content.File = new List<File> { new File { Path = "Cars.meta" }, new File { Path = "Garage.ess" } };
			project.Property = new List<Property>();
			project.SaveProperty(EWellKnownProperties.EssentialVersion, "0.01");
			project.SaveProperty(EWellKnownProperties.OutputDirectory, ".\\bin");
			XmlSerializationHelper.Save(path, project);

			var loaded = EssentialLoader.LoadAndIndex(path);

			Assert.Equal("Demo", loaded.Name);
			Assert.Equal("ann", loaded.Author);
			Assert.Equal(new[] { "Cars.meta", "Garage.ess" }, loaded.Content.File.ConvertAll(f => f.Path));
			Assert.Equal("0.01", loaded.ReadProperty(EWellKnownProperties.EssentialVersion));
			Assert.Equal(".\\bin", loaded.ReadProperty(EWellKnownProperties.OutputDirectory));
			// LoadFromDirectory is the full path of the folder holding the project file.
			Assert.Equal(new DirectoryInfo(dir).FullName, loaded.LoadFromDirectory);
		}

		[Fact]
		public void NewProjectTemplateLoadsWithoutProperties()
		{
			var path = Path.Combine(TestFiles.NewFolder(), "New.essprj");
			// The file has no Property element, so a well-known key reads as null, and the empty
			// Content gives an empty file list.
			System.IO.File.WriteAllText(path, "<?xml version='1.0' encoding='utf-8' ?>\r\n<EssentialProject xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'\r\n  Name='New' Author='ann' LastModified='2026-01-02T03:04:05Z' >\r\n  <Content>\r\n  </Content>\r\n</EssentialProject>\r\n");

			var loaded = EssentialLoader.LoadAndIndex(path);

			Assert.Equal("New", loaded.Name);
			Assert.Empty(loaded.Content.File);
			Assert.Null(loaded.ReadProperty(EWellKnownProperties.OutputDirectory));
		}

		private class CountingReporter : PegErrorReporter
		{
			/// <summary>
			/// Every error and warning reaches OnError, so Seen keeps them all in the order
			/// reported.
			/// </summary>
			public readonly List<ErrorInformation> Seen = new List<ErrorInformation>();

			protected override void OnError(ErrorInformation errorInformation)
			{
				Seen.Add(errorInformation);
			}
		}

		[Fact]
		public void PegErrorReporterCountsAndClears()
		{
			var reporter = new CountingReporter();
			var location = new SourceLocation("a.meta", new SourceSpan(new SourcePoint(1, 1), new SourcePoint(1, 3), 2));
			// Format arguments are kept apart from the message: Arguments[0] of this error is "X".
			reporter.ReportError(location, "Unknown type {0}", "X");
			reporter.ReportError(location, "Duplicate");
			reporter.ReportWarning(location, "Hm");

			Assert.True(reporter.HasErrors);
			// Two errors and one warning are counted per level, while all three reach OnError.
			Assert.Equal(2, reporter.ErrorCount);
			Assert.Equal(1, reporter.WarningCount);
			Assert.Equal(3, reporter.Seen.Count);
			Assert.Equal(ErrorLevel.Warning, reporter.Seen[2].Level);
			Assert.Equal("X", reporter.Seen[0].Arguments[0]);

			// Clear resets the error and warning counts; Seen belongs to the subclass and keeps
			// its entries.
			reporter.Clear();
			Assert.False(reporter.HasErrors);
			Assert.Equal(0, reporter.WarningCount);
		}
	}
}
