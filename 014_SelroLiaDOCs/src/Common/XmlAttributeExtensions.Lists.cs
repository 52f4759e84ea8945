using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// The list and property elements the processes plug-in's IXmlSerializable data use (054): a list
	/// is an element named after the list with one child element per item.
	/// </summary>
	public static partial class XmlAttributeExtensions
	{
		private const string GuidItemName = "Guid";

		/// <summary>
		/// The attribute as a double (invariant culture); defaultValue when absent or not a number.
		/// </summary>
		public static double GetDoubleAttribute(this XmlReader reader, string name, double defaultValue = 0)
		{
			string value = reader.GetAttribute(name);
			return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result) ? result : defaultValue;
		}

		/// <summary>
		/// The attribute as an enum member (by name or number); defaultValue when absent or unknown.
		/// </summary>
		public static T GetEnumAttribute<T>(this XmlReader reader, string name, T defaultValue) where T : struct, Enum
		{
			string value = reader.GetAttribute(name);
			return Enum.TryParse<T>(value, true, out var result) ? result : defaultValue;
		}

		/// <summary>
		/// Writes the list element with one child per item (writeItem writes it); an empty or null
		/// list writes nothing unless writeEmpty is set.
		/// </summary>
		public static void WriteList<T>(this XmlWriter writer, string name, IEnumerable<T> items, Action<T> writeItem, bool writeEmpty = false)
		{
			var list = items == null ? new List<T>() : new List<T>(items);
			if (list.Count == 0 && !writeEmpty)
				return;

			writer.WriteStartElement(name);
			foreach (T item in list)
				writeItem(item);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the list of guids, one Guid element each; an empty list writes nothing.
		/// </summary>
		public static void WriteList(this XmlWriter writer, string name, IEnumerable<Guid> items)
		{
			writer.WriteList(name, items, g => writer.WriteElementString(GuidItemName, g.ToString()));
		}

		/// <summary>
		/// Writes the element with the given XML (as XmlSerializer gives it) inside; a null or empty
		/// XML writes nothing.
		/// </summary>
		public static void WritePropertyXml(this XmlWriter writer, string name, string xml)
		{
			if (string.IsNullOrEmpty(xml))
				return;

			writer.WriteStartElement(name);
			writer.WriteOuterXml(xml);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads the list element the reader stands on: the outer XML of each child goes to
		/// readItem; the reader is left after the list's end element.
		/// </summary>
		public static void ReadList(this XmlReader reader, Action<string> readItem)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				reader.MoveToContent();
				return;
			}

			reader.Read();
			reader.MoveToContent();
			while (reader.NodeType == XmlNodeType.Element)
			{
				readItem(reader.ReadOuterXml());
				reader.MoveToContent();
			}

			reader.ReadEndElement();
			reader.MoveToContent();
		}

		/// <summary>
		/// Reads the list element the reader stands on, each child as a T by XmlSerializer.
		/// </summary>
		public static List<T> ReadList<T>(this XmlReader reader)
		{
			var list = new List<T>();
			reader.ReadList(xml => list.Add(XmlHelper.Deserialize<T>(xml)));
			return list;
		}

		/// <summary>
		/// Reads the list of guids WriteList wrote; an item that is not a guid is passed over.
		/// </summary>
		public static List<Guid> ReadGuidList(this XmlReader reader)
		{
			var list = new List<Guid>();
			reader.ReadList(xml =>
			{
				using (var item = XmlReader.Create(new System.IO.StringReader(xml)))
				{
					item.MoveToContent();
					if (Guid.TryParse(item.ReadElementContentAsString(), out Guid guid))
						list.Add(guid);
				}
			});
			return list;
		}
	}
}
