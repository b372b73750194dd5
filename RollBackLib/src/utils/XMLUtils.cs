using System;
using System.IO;
using System.Xml.Serialization;

namespace RollbackLib.src.utils
{
	/// <summary>
	/// Writes and reads objects as XML files with XmlSerializer.
	/// </summary>
	public static class XMLUtils
	{
		/// <summary>
		/// Serializes obj with the serializer of its own type; the file's folder is created first.
		/// </summary>
		public static void SaveObjectToXML(string file, object obj)
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(file));
			Directory.CreateDirectory(dir);
			XmlSerializer serializer = new XmlSerializer(obj.GetType());
			using (StreamWriter writer = new StreamWriter(file))
			{
				serializer.Serialize(writer, obj);
			}
		}

		public static object DeSerializeFromXML(string file, Type type)
		{
			XmlSerializer serializer = new XmlSerializer(type);
			using (StreamReader reader = new StreamReader(file))
			{
				return serializer.Deserialize(reader);
			}
		}
	}
}
