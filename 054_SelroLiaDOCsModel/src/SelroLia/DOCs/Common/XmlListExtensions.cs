using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Lists written as one element holding an element per item, as the process mail's data
	/// keeps its documents, next objects and next users; enum attributes.
	/// </summary>
	internal static class XmlListExtensions
	{
		/// <summary>
		/// The attribute as a member of the enum (by name or number, case ignored); defaultValue when
		/// the attribute is absent, empty or names no member.
		/// </summary>
		public static T GetEnumAttribute<T>(this XmlReader reader, string name, T defaultValue)
			where T : struct
		{
			var value = reader.GetAttribute(name);

			if (string.IsNullOrEmpty(value))
				return defaultValue;

			return Enum.TryParse(value, true, out T result) ? result : defaultValue;
		}

		/// <summary>
		/// Reads the list element the reader stands on: each item element is handed over as its
		/// outer XML; the reader ends after the list element.
		/// </summary>
		public static void ReadList(this XmlReader reader, Action<string> readItem)
		{
			if (readItem == null)
				throw new ArgumentNullException(nameof(readItem));

			if (reader.IsEmptyElement)
			{
				reader.ReadStartElement();
				return;
			}

			reader.ReadStartElement();
			reader.MoveToContent();

			while (reader.NodeType == XmlNodeType.Element)
			{
				readItem(reader.ReadOuterXml());
				reader.MoveToContent();
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes the list element with an item written by writeItem for each item; without
		/// items nothing is written unless writeEmpty asks for the empty element.
		/// </summary>
		public static void WriteList<T>(this XmlWriter writer, string name, IEnumerable<T> items, Action<T> writeItem, bool writeEmpty = false)
		{
			if (writeItem == null)
				throw new ArgumentNullException(nameof(writeItem));

			if (items == null || !items.Any())
			{
				if (writeEmpty && items != null)
				{
					writer.WriteStartElement(name);
					writer.WriteEndElement();
				}

				return;
			}

			writer.WriteStartElement(name);
			foreach (var item in items)
				writeItem(item);
			writer.WriteEndElement();
		}
	}
}
