using System.IO;
using System.Threading.Tasks;
using System.Xml;

namespace FMLayoutLens_Core
{
	public static class FMC_XMLManipulation
	{
		/// <summary>
		/// Null for text that is not well-formed XML.
		/// </summary>
		public static async Task<XmlDocument> XMLParse(string xmlString)
		{
			var xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			try {
				xmlDoc.LoadXml(xmlString);
			}
			catch (XmlException) {
				return null;
			}
			return xmlDoc;
		}

		/// <summary>
		/// The same XML, indented.
		/// </summary>
		public static async Task<string> XMLReadWriteFormat(string xmlString)
		{
			var xmlDoc = await XMLParse(xmlString);
			var writer = new StringWriter();
			using (var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { Indent = true, IndentChars = "\t" })) {
				xmlDoc.Save(xmlWriter);
			}
			return writer.ToString();
		}
	}
}
