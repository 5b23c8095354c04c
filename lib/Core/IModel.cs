namespace Essential.Core
{
	/// <summary>
	/// The model of one parsed file.
	/// </summary>
	public interface IModel
	{
	}

	/// <summary>
	/// An element of a model, with the file and the text it was read from.
	/// </summary>
	public interface IModelElement
	{
		string FileName { get; set; }

		SourceSpan Span { get; set; }
	}

	public interface IParser2
	{
		void CreateParser();

		IModel Parse(string fileName, string input, IErrorReporter errorReporter);
	}
}
