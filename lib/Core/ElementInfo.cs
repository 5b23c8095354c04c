namespace Essential.Core.Naming
{
	/// <summary>
	/// Where an element stands: its namespace and its full name.
	/// </summary>
	public class ElementInfo
	{
		public string Namespace { get; set; }

		public string FullQualifiedName { get; set; }
	}
}
