using System.Collections.Generic;
using Essential.Core;

namespace Essential.Model.StringTemplate
{
	/// <summary>
	/// A parsed template group (.stg, .sta); its name is the namespace of its templates.
	/// </summary>
	public class STGroup : ModelElement, IModel
	{
		public STGroup()
		{
			Templates = new List<STTemplate>();
		}

		public List<STTemplate> Templates { get; private set; }
	}

	public class STTemplate : ModelElement
	{
		public STTemplate()
		{
			Parameters = new List<string>();
			Calls = new List<STTemplateRef>();
		}

		public List<string> Parameters { get; private set; }

		/// <summary>
		/// The other templates this one calls, as &lt;name(...)&gt; or &lt;x:name(...)&gt;.
		/// </summary>
		public List<STTemplateRef> Calls { get; private set; }

		public string Body { get; set; }
	}

	public class STTemplateRef : ModelElement
	{
	}
}
