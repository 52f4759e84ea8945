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
	}
}
