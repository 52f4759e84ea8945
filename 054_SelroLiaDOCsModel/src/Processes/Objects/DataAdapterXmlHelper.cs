/*
 * Reads and writes IXmlSerializable objects to XML strings and to tagged elements. A shared
 * concurrent dictionary, keyed by reader or writer instance, records whether that instance uses
 * the new format. Read(string) and Write(object) register their own reader or writer as new format
 * for the length of the call, and ReadSubtree passes the parent's flag on to its child reader.
 * ReadXml and WriteXml implementations query the flag through IsNewSchema. Entries are removed in
 * finally blocks, so a flag exists only while its call runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;

#pragma warning disable CS1591

namespace SelroLia.DOCs.Model.Processes.Objects
{
	/// <summary>
	/// Представляет инструменты для сериализации объектов <see cref="ExtendedDataAdapter"/>.
	/// </summary>
	internal static class DataAdapterXmlHelper
    {
		/// <summary>
		/// Словарь сериализуемых объектов и параметров их сериализации.
		/// </summary>
	    private static readonly ConcurrentDictionary<IDisposable, bool> _serializators = new ConcurrentDictionary<IDisposable, bool>();

		/// <summary>
		/// Определяет, разбирается ли в данный момент объект <see cref="XmlReader"/> в новом формате.
		/// </summary>
		/// <param name="reader">Объект чтения.</param>
		/// <returns>Новый ли формат используется в чтении.</returns>
	    public static bool IsNewSchema(this XmlReader reader)
	    {
		    // A reader that was never registered reports false.
		    return _serializators.TryGetValue(reader, out var newSchema) && newSchema;
	    }

		/// <summary>
		/// Определяет, записывается ли в данный момент объект <see cref="XmlWriter"/> в новом формате.
		/// </summary>
		/// <param name="reader">Объект записи.</param>
		/// <returns>Новый ли формат используется в записи.</returns>
	    public static bool IsNewSchema(this XmlWriter reader)
	    {
		    return _serializators.TryGetValue(reader, out var newSchema) && newSchema;
	    }
		
		#region Read

		public static void Read(string data, IXmlSerializable @object)
		{
			// Null or empty data leaves the object untouched instead of raising a parse error.
			if (string.IsNullOrEmpty(data))
			{
				return;
			}

			try
			{
				using (var xmlReader = XDocument.Parse(data).Root.CreateReader())
				{
					try
					{
						_serializators.TryAdd(xmlReader, true);
						// Moves onto the root element so ReadXml starts at its start tag.
						xmlReader.Read();
						@object.ReadXml(xmlReader);
					}
					finally
					{
						_serializators.TryRemove(xmlReader, out _);
					}
				}
			}
			catch (Exception exception)
			{
				// Any failure, parse errors included, is wrapped together with the source data.
				throw new XmlDataException(data, exception);
			}
		}

		/// <summary>
		/// Выполняет вычитывание вложенного XML из потока и инициализацию объекта <paramref name="object"/>.
		/// </summary>
		/// <param name="reader">Поток для чтения.</param>
		/// <param name="object">Объект, который необходимо инициализировать.</param>
		/// <returns>Признак выполнения чтения.</returns>
		public static bool ReadSubtree(XmlReader reader, IXmlSerializable @object)
		{
			using (var xmlChildReader = reader.ReadSubtree())
			{
				// An empty element returns false without calling ReadXml. After the child reader
				// is disposed, the parent reader sits on the subtree's end node.
				if (xmlChildReader != null && xmlChildReader.Read() && !xmlChildReader.IsEmptyElement)
				{
					try
					{
						_serializators.TryAdd(xmlChildReader, reader.IsNewSchema());
						@object.ReadXml(xmlChildReader);
					}
					finally
					{
						_serializators.TryRemove(xmlChildReader, out _);
					}

					return true;
				}
			}

			return false;
		}
		
		public static void Read(string tag, XmlReader reader, IXmlSerializable @object)
		{
			// A different current element is left unconsumed, so callers can probe optional tags
			// one after another.
			if (reader.Name != tag)
			{
				return;
			}

			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmptyElement)
			{
				return;
			}

			@object.ReadXml(reader);
			// Assumes the object's ReadXml stops on this element's end tag.
			reader.ReadEndElement();
		}

		/// <summary>
		/// Returns null both when the tag is absent and when it is empty, so callers cannot tell
		/// the two cases apart.
		/// </summary>
		public static string Read(string tag, XmlReader reader)
		{
			if (reader.Name != tag)
			{
				return null;
			}

			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmptyElement)
			{
				return null;
			}

			string data = reader.ReadString();
			reader.ReadEndElement();

			return data;
		}
		
		public static List<T> ReadList<T>(XmlReader reader, string itemTag, Func<T> createItem)
			where T : IXmlSerializable
		{
			var list = new List<T>();

			// ReadToFollowing searches forward past any nodes in between for the first item. Empty
			// items are consumed and skipped, so <Item/><Item>..</Item> yields one object. The
			// loop continues only while ReadXml leaves the reader on another itemTag element.
			if (reader.ReadToFollowing(itemTag))
			{
				do
				{
					if (reader.IsEmptyElement)
					{
						reader.ReadInnerXml();
					}
					else
					{
						var @object = createItem();
						@object.ReadXml(reader);
						list.Add(@object);
					}
				}
				while (reader.Name == itemTag);
			}

			return list;
		}

		public static List<T> ReadList<T>(string tag, XmlReader reader, string itemTag, Func<T> createItem)
			where T : IXmlSerializable
		{
			var list = new List<T>();

			if (reader.Name != tag)
			{
				return list;
			}

			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();
			
			if (isEmptyElement)
			{
				return list;
			}

			do
			{
				if (reader.IsEmptyElement)
				{
					reader.ReadInnerXml();
				}
				else
				{
					var @object = createItem();
					@object.ReadXml(reader);
					list.Add(@object);
				}
			}
			while (reader.Name == itemTag);

			// Expects the last item's ReadXml to leave the reader on the wrapper's end tag.
			reader.ReadEndElement();

			return list;
		}
		
		#endregion
		#region Write

		public static string Write(IXmlSerializable @object)
		{
			if (@object == null)
			{
				return null;
			}
			
			var stringBuilder = new StringBuilder();

			using (var writer = XmlWriter.Create(stringBuilder, XmlHelper.CreateWriterSettings()))
			{
				try
				{
					_serializators.TryAdd(writer, true);
					@object.WriteXml(writer);
					// Writer settings come from XmlHelper, and the result is taken after Flush so
					// buffered output reaches the StringBuilder.
					writer.Flush();
				}
				finally
				{
					_serializators.TryRemove(writer, out _);
				}

				return stringBuilder.ToString();
			}
		}

		public static void Write(string tag, XmlWriter writer, IXmlSerializable @object)
		{
			writer.WriteStartElement(tag);
			@object.WriteXml(writer);
			writer.WriteEndElement();
		}
		
		public static void Write(string tag, XmlWriter writer, IXmlSerializable @object, Action beforeAction)
		{
			writer.WriteStartElement(tag);
			// Runs right after the start tag, so it may write attributes before the object's
			// content.
			beforeAction();
			@object.WriteXml(writer);
			writer.WriteEndElement();
		}

		public static void WriteList<T>(string tag, XmlWriter writer, ICollection<T> objects)
			where T : IXmlSerializable
		{
			// An empty collection writes no element at all, rather than an empty one.
			if (objects.Count == 0)
			{
				return;
			}

			writer.WriteStartElement(tag);

			try
			{
				foreach (T @object in objects)
				{
					// An item that fails to write stops the whole list and the error is passed on
					// to the caller.
					try
					{
						@object.WriteXml(writer);
					}
					catch
					{
						throw;
					}
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
		}

		public static void WriteList<T>(string tag, XmlWriter writer, ICollection<T> objects, Predicate<T> condition)
			where T : IXmlSerializable
		{
			if (objects.Count == 0)
			{
				return;
			}

			writer.WriteStartElement(tag);

			try
			{
				foreach (T @object in objects)
				{
					// Emptiness is checked before filtering, so an empty element is still written
					// if the condition rejects every item.
					if (condition(@object))
					{
						try
						{
							@object.WriteXml(writer);
						}
						catch
						{
							throw;
						}
					}
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
		}

		public static void Write(string tag, XmlWriter writer, string xml)
		{
			if (string.IsNullOrEmpty(xml))
			{
				return;
			}

			writer.WriteStartElement(tag);

			try
			{
				// A null XmlResolver stops external resources from being resolved while parsing.
				var document = new XmlDocument { XmlResolver = null };
				document.LoadXml(xml);
				document.DocumentElement.WriteTo(writer);
			}
			catch (XmlException)
			{
				// Text that is not well-formed XML is written, escaped, as the element's text
				// instead of failing.
				writer.WriteString(xml);
			}

			writer.WriteEndElement();
		}
		
		#endregion
	}
}
