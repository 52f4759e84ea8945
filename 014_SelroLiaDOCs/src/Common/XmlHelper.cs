using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Common settings of the product's XML readers and writers.
	/// </summary>
	public static class XmlHelper
	{
		/// <summary>
		/// UTF-8 without a byte-order mark; the target stream or text stays open.
		/// </summary>
		public static XmlWriterSettings CreateWriterSettings()
		{
			return new XmlWriterSettings
			{
				Encoding = new UTF8Encoding(false),
				CloseOutput = false,
			};
		}

		/// <summary>
		/// No DTD processing and no external resources; the source stream stays open.
		/// </summary>
		public static XmlReaderSettings CreateReaderSettings()
		{
			return new XmlReaderSettings
			{
				DtdProcessing = DtdProcessing.Prohibit,
				XmlResolver = null,
				CloseInput = false,
			};
		}

		/// <summary>
		/// Writes the value as an XML element of the given type, indented, without an XML
		/// declaration (callers that write a file put their own before it); the stream stays open.
		/// </summary>
		public static void Serialize(Stream stream, Type type, object value)
		{
			XmlWriterSettings settings = CreateWriterSettings();
			settings.Indent = true;
			settings.OmitXmlDeclaration = true;

			using (XmlWriter writer = XmlWriter.Create(stream, settings))
			{
				new XmlSerializer(type).Serialize(writer, value);
			}
		}

		/// <summary>
		/// Writes the value to the file (created or replaced) as an XML document of the value's
		/// type, which DeserializeFromFile reads back.
		/// </summary>
		public static void Serialize(string fileName, object value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			XmlWriterSettings settings = CreateWriterSettings();
			settings.Indent = true;

			using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
			using (XmlWriter writer = XmlWriter.Create(stream, settings))
			{
				new XmlSerializer(value.GetType()).Serialize(writer, value);
			}
		}

		/// <summary>
		/// Reads the whole file as one document of type T.
		/// </summary>
		public static T DeserializeFromFile<T>(this string fileName)
		{
			using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (XmlReader reader = XmlReader.Create(stream, CreateReaderSettings()))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}

		/// <summary>
		/// Reads the XML text as one document of type T, with the given serializer or a new one.
		/// </summary>
		public static T Deserialize<T>(string xml, XmlSerializer serializer = null)
		{
			using (StringReader text = new StringReader(xml))
			using (XmlReader reader = XmlReader.Create(text, CreateReaderSettings()))
			{
				return (T)(serializer ?? new XmlSerializer(typeof(T))).Deserialize(reader);
			}
		}

		/// <summary>
		/// The value as an XML text of its own type, without the xsi/xsd namespace declarations
		/// and without an XML declaration (the form stored in the log description columns).
		/// </summary>
		public static string SerializeWithoutNamespace(this object value)
		{
			var namespaces = new XmlSerializerNamespaces();
			namespaces.Add(string.Empty, string.Empty);

			XmlWriterSettings settings = CreateWriterSettings();
			settings.OmitXmlDeclaration = true;

			using (var text = new StringWriter())
			{
				using (XmlWriter writer = XmlWriter.Create(text, settings))
				{
					new XmlSerializer(value.GetType()).Serialize(writer, value, namespaces);
				}

				return text.ToString();
			}
		}
		/// <summary>
		/// The name of the root element of the XML text (the type name XmlSerializer gives it);
		/// null for an empty or malformed text.
		/// </summary>
		public static string GetOuterXmlDataTypeName(string xml)
		{
			if (string.IsNullOrEmpty(xml))
				return null;

			try
			{
				using (XmlReader reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }))
					return reader.MoveToContent() == XmlNodeType.Element ? reader.LocalName : null;
			}
			catch (XmlException)
			{
				return null;
			}
		}

		/// <summary>
		/// The type of T's assembly, T or derived from it, named as the root element of the XML text;
		/// T itself when none is.
		/// </summary>
		public static Type GetOuterXmlDataType<T>(string xml)
		{
			string name = GetOuterXmlDataTypeName(xml);
			if (name != null && name != typeof(T).Name)
			{
				foreach (Type type in Plugins.AssemblyLoader.GetLoadableTypes(typeof(T).Assembly))
				{
					if (type.Name == name && typeof(T).IsAssignableFrom(type))
						return type;
				}
			}

			return typeof(T);
		}

		/// <summary>
		/// The XML of the data inside a property element (as WritePropertyXml writes it): when the
		/// root element names no type of T's kind, its first child element; otherwise the text as is.
		/// </summary>
		public static string UnwrapXmlDataType<T>(string xml)
		{
			string name = GetOuterXmlDataTypeName(xml);
			if (name == null || GetOuterXmlDataType<T>(xml) != typeof(T) || name == typeof(T).Name)
				return xml;

			using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
			{
				reader.MoveToContent();
				if (reader.IsEmptyElement)
					return xml;

				reader.Read();
				return reader.MoveToContent() == XmlNodeType.Element ? reader.ReadOuterXml() : xml;
			}
		}
	}
}
