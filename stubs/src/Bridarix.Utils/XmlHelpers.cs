/*
 * Stand-in for Bridarix.Utils.XmlHelpers (the maker's utility library): the LINQ to XML helpers
 * the server manager calls.
 */
using System.Linq;
using System.Xml.Linq;

namespace Bridarix.Utils
{
	public static class XmlHelpers
	{
		/// <summary>
		/// The text of the child element named childName, or null when there is none.
		/// </summary>
		public static string ReadNodeContent(XElement parent, string childName)
		{
			return parent.Element(childName)?.Value;
		}

		/// <summary>
		/// Removes every element of the document with one of the given names.
		/// </summary>
		public static void RemoveXmlElements(XDocument doc, params string[] names)
		{
			doc.Descendants().Where(e => names.Contains(e.Name.LocalName)).ToList().ForEach(e => e.Remove());
		}
	}
}
