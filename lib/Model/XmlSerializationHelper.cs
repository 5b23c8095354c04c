/*
 * Reads and writes objects as XML files through XmlSerializer. EssentialLoader uses it to read a
 * project file and record the folder it came from.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Essential.Model.Project;

namespace Essential.Model
{
	public static class XmlSerializationHelper
	{
		public static void Save<T>(string path, T obj)
		{
			var serializer = new XmlSerializer(typeof(T));
			// With append set to false, any existing file is overwritten, and the text is written
			// as UTF-8.
			using (var writer = new StreamWriter(path, false, Encoding.UTF8))
			{
				serializer.Serialize(writer, obj);
			}
		}

		public static T Load<T>(string path)
		{
			var serializer = new XmlSerializer(typeof(T));
			using (var reader = new StreamReader(path))
			{
				return (T)serializer.Deserialize(reader);
			}
		}
	}

	public static class EssentialLoader
	{
		/// <summary>
		/// Reads a project file and remembers the folder it stands in.
		/// </summary>
		public static EssentialProject LoadAndIndex(string path)
		{
			var project = XmlSerializationHelper.Load<EssentialProject>(path);
			// LoadFromDirectory is XmlIgnore, so it is filled here after every load and never
			// written back.
			project.LoadFromDirectory = new FileInfo(path).Directory.FullName;
			return project;
		}
	}
}
