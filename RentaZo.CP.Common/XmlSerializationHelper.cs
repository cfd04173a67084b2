/*
 * Turns the objects that the server stores as XML (connection parameters, content rules, import
 * settings) into text and back with the XmlSerializer. The text has no XML declaration and no
 * namespace declarations, so an array of connection parameters starts with
 * "<ArrayOfConnectionParam>".
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace RentaZo.CP.Common
{
	public static class XmlSerializationHelper
	{
		public static string SerializeObject<T>(T obj)
		{
			return serialize(typeof(T), obj);
		}

		public static string SerializeArray<T>(T[] array)
		{
			return serialize(typeof(T[]), array);
		}

		public static T DeserializeObject<T>(string xml)
		{
			return (T)deserialize(typeof(T), xml);
		}

		public static T[] DeserializeArray<T>(string xml)
		{
			return (T[])deserialize(typeof(T[]), xml);
		}

		private static string serialize(System.Type type, object obj)
		{
			XmlSerializerNamespaces noNamespaces = new XmlSerializerNamespaces();
			noNamespaces.Add("", "");
			XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true };
			using (StringWriter sw = new StringWriter())
			{
				using (XmlWriter writer = XmlWriter.Create(sw, settings))
				{
					new XmlSerializer(type).Serialize(writer, obj, noNamespaces);
				}
				return sw.ToString();
			}
		}

		private static object deserialize(System.Type type, string xml)
		{
			using (StringReader sr = new StringReader(xml))
			{
				return new XmlSerializer(type).Deserialize(sr);
			}
		}
	}
}
