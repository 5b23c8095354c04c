using System.Collections.Generic;
using Essential.Core;
using Essential.Model.EssentialLang;
using Essential.Model.Trx;

namespace Essential.Parser.ModelCheck
{
	/// <summary>
	/// The semantic rules of metamodels, models and control files.
	/// </summary>
	public static class ModelChecker
	{
		public static void Check(Dictionary<string, IModel> parsedFiles, string fileName, EssentialFile file, IErrorReporter reporter, IResourceLocator locator)
		{
		}

		public static void CheckTrx(string fileName, TransformationFile file, IErrorReporter reporter, IResourceLocator locator)
		{
		}
	}
}
