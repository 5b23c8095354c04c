/*
 * Describes the project file as classes for XmlSerializer. EssentialProject is the root element
 * and carries name, author and last change as attributes. It holds a Content element listing File
 * paths and repeated Property elements with name and value pairs. SaveProperty and ReadProperty
 * access those pairs through the name of a well-known key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Essential.Model.Project
{
	public enum EWellKnownProperties
	{
		EssentialVersion,
		OutputDirectory
	}

	/// <summary>
	/// The .essprj file: name, author, last change, the project's files and its properties.
	/// </summary>
	[XmlRoot("EssentialProject")]
	public class EssentialProject
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Author { get; set; }

		[XmlAttribute("LastModified")]
		public DateTime LastChange { get; set; }

		public Content Content { get; set; }

		/// <summary>
		/// XmlElement puts each item directly under the root as a Property element, with no
		/// wrapping list element.
		/// </summary>
		[XmlElement("Property")]
		public List<Property> Property { get; set; }

		/// <summary>
		/// The folder the project file was read from; project file paths are relative to it.
		/// </summary>
		[XmlIgnore]
		public string LoadFromDirectory { get; set; }

		public void SaveProperty(EWellKnownProperties key, string value)
		{
			// The list may be null after loading a file that has no Property elements, so it is
			// created on first write.
			if (Property == null) Property = new List<Property>();
			// The key's enum name is the stored name, e.g. OutputDirectory becomes
			// "OutputDirectory". An existing entry is updated rather than duplicated.
			var property = Property.FirstOrDefault(p => p.Name == key.ToString());
			if (property == null)
			{
				property = new Property { Name = key.ToString() };
				Property.Add(property);
			}
			property.Value = value;
		}

		public string ReadProperty(EWellKnownProperties key)
		{
			// Returns null both when nothing was ever saved and when the key is absent. If
			// duplicates exist, the first one wins.
			if (Property == null) return null;
			var property = Property.FirstOrDefault(p => p.Name == key.ToString());
			return property == null ? null : property.Value;
		}
	}

	public class Content
	{
		public Content()
		{
			File = new List<File>();
		}

		[XmlElement("File")]
		public List<File> File { get; set; }
	}

	public class File
	{
		[XmlAttribute]
		public string Path { get; set; }
	}

	public class Property
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Value { get; set; }
	}
}
