using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PelroBex.Util
{
	/// <summary>
	/// XML parsing and XmlSerializer round trips.
	/// </summary>
	public class XmlHelper
	{
		/// <summary>
		/// The document element of the given XML text.
		/// </summary>
		public static XmlNode ToXmlNode(string xml)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			return document.DocumentElement;
		}

		/// <summary>
		/// The object as XmlSerializer writes it, without the XML declaration.
		/// </summary>
		public static string XmlSerialize(object value)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			StringBuilder builder = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(builder, settings))
				new XmlSerializer(value.GetType()).Serialize(writer, value);
			return builder.ToString();
		}

		public static object XmlDeserialize(Type type, string xml)
		{
			using (StringReader reader = new StringReader(xml))
				return new XmlSerializer(type).Deserialize(reader);
		}
	}
}
