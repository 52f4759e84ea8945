using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Common.TextSerializers
{
	/// <summary>
	/// The XML serializers of the types written as XML. A type is registered once (building an
	/// XmlSerializer is costly); the serializer is then shared by every write and read of the type.
	/// An instance writes the XML form of TextDataWriter to a stream: objects, arrays and elements
	/// are all XML elements, UTF-8 without a byte order mark; the stream stays open on Close.
	/// </summary>
	public partial class XmlDataWriter : TextDataWriter
	{
		private static readonly ConcurrentDictionary<Type, XmlSerializer> _serializers = new ConcurrentDictionary<Type, XmlSerializer>();

		public static void Register<T>()
		{
			_serializers.GetOrAdd(typeof(T), type => new XmlSerializer(type));
		}

		/// <summary>
		/// The serializer of a registered type; a type not registered throws InvalidOperationException.
		/// </summary>
		public static XmlSerializer GetSerializer<T>()
		{
			if (_serializers.TryGetValue(typeof(T), out var serializer))
				return serializer;

			throw new InvalidOperationException($"Type {typeof(T).FullName} is not registered for XML serialization");
		}

		private readonly Stream _output;
		private readonly XmlWriter _writer;

		public XmlDataWriter(Stream output, bool indent)
		{
			_output = output ?? throw new ArgumentNullException(nameof(output));
			_writer = XmlWriter.Create(output, new XmlWriterSettings
			{
				Indent = indent,
				Encoding = new UTF8Encoding(false),
				CloseOutput = false,
			});
		}

		public override bool IsXml => true;

		public override bool IsJson => false;

		public override Stream Output => _output;

		public override void WriteStartDocument() => _writer.WriteStartDocument();

		public override void WriteEndDocument() => _writer.WriteEndDocument();

		public override void WriteStartObject(string name) => _writer.WriteStartElement(name);

		public override void WriteForcedStartObject(string name) => _writer.WriteStartElement(name);

		public override void WriteEndObject() => _writer.WriteEndElement();

		public override void WriteStartArray(string name) => _writer.WriteStartElement(name);

		public override void WriteEndArray() => _writer.WriteEndElement();

		public override void WriteStartElement(string name) => _writer.WriteStartElement(name);

		public override void WriteEndElement() => _writer.WriteEndElement();

		public override void WriteAttributeString(string name, string value) => _writer.WriteAttributeString(name, value);

		public override void WriteAttributeString(string name, string value, string prefix, string ns) => _writer.WriteAttributeString(prefix, name, ns, value);

		public override void WriteElementString(string name, string value) => _writer.WriteElementString(name, value);

		public override void WriteValueString(string value) => _writer.WriteString(value);

		public override void WriteRaw(string data) => _writer.WriteRaw(data);

		public override void WriteComment(string text) => _writer.WriteComment(text);

		/// <summary>
		/// The type must be registered; it is checked first, so an unregistered type fails with
		/// InvalidOperationException without leaving XmlSerializeAction of the type unusable.
		/// </summary>
		public override void Serialize<T>(T value)
		{
			GetSerializer<T>();
			XmlSerializeAction<T>.Instance.Serialize(_writer, value);
		}

		public override void Flush() => _writer.Flush();

		public override void Close() => _writer.Close();
	}
}
