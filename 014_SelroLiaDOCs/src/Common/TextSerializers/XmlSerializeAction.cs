/*
 * Caches an XML serializer separately for each T. The static constructor runs once per closed type
 * and builds a single shared instance from XmlDataWriter.GetSerializer, along with a shared
 * namespace set. Serialize and Deserialize both delegate to that cached serializer.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Common.TextSerializers
{
	internal sealed class XmlSerializeAction<T>
	{
		public static XmlSerializeAction<T> Instance
		{
			get;
		}

		public static readonly XmlSerializerNamespaces Xmlns;

		static XmlSerializeAction()
		{
			Xmlns = CreateXmlns();

			Instance = new XmlSerializeAction<T>(XmlDataWriter.GetSerializer<T>());
		}

		private readonly XmlSerializer _serializer;

		private XmlSerializeAction(XmlSerializer serializer)
		{
			_serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
		}

		private static XmlSerializerNamespaces CreateXmlns()
		{
			var savedNamespaces = new XmlSerializerNamespaces();

			// Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
			// default xsi and xsd declarations to the root element.
			savedNamespaces.Add(string.Empty, string.Empty);

			return savedNamespaces;
		}

		public void Serialize(XmlWriter writer, T obj)
		{
			_serializer.Serialize(writer, obj, Xmlns);
		}

		public T Deserialize(XmlReader reader)
		{
			return (T)_serializer.Deserialize(reader);
		}
	}
}
