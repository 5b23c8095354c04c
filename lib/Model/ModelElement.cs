using Essential.Core;
using Essential.Core.Naming;

namespace Essential.Model
{
	/// <summary>
	/// Base of every parsed element: its name, where it stands in its file and in the namespaces.
	/// </summary>
	public abstract class ModelElement : IModelElement
	{
		protected ModelElement()
		{
			ElementInfo = new ElementInfo();
		}

		public string Name { get; set; }

		public string FileName { get; set; }

		public SourceSpan Span { get; set; }

		public ElementInfo ElementInfo { get; set; }

		public SourceLocation Location
		{
			get { return new SourceLocation(FileName, Span); }
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
