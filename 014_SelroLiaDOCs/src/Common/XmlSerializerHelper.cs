/*
 * Reads and writes objects as XML with XmlSerializer, from a file path or a stream. Every read
 * goes through InternalReadXml and every write through InternalWriteXml. Each call builds a new
 * serializer for the requested type, and writes share one indented settings object.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Common
{
	public static class XmlSerializerHelper
	{
		#region Methods

		public static T OpenXml<T>( string fileName )
		{
			using (var reader = XmlReader.Create( fileName ))
			{
				object obj = InternalReadXml( reader, typeof (T) );
				return (T) obj;
			}
		}

		public static object OpenXml( string fileName, System.Type type )
		{
			using (var reader = XmlReader.Create( fileName ))
			{
				return InternalReadXml( reader, type );
			}
		}

		/// <summary>
		/// An XmlReader created over a stream with default settings leaves the caller's stream open
		/// when it closes.
		/// </summary>
		public static T OpenXml<T>( Stream stream )
		{
			using (var reader = XmlReader.Create( stream ))
			{
				object obj = InternalReadXml( reader, typeof (T) );
				return (T) obj;
			}
		}

		public static object OpenXml( Stream stream, System.Type type )
		{
			using (var reader = XmlReader.Create( stream ))
			{
				return InternalReadXml( reader, type );
			}
		}

		private static object InternalReadXml( XmlReader reader, System.Type type )
		{
			var serializer = new XmlSerializer( type );
			object obj = serializer.Deserialize( reader );
			// The reader is closed here and disposed again by the caller's using block; the second
			// close has no further effect.
			reader.Close();
			return obj;
		}

		#endregion

		#region Methods

		/// <summary>
		/// A single static settings instance is reused by every write, so output is always
		/// indented.
		/// </summary>
		private static readonly XmlWriterSettings _xmlWriterSettings = new XmlWriterSettings {Indent = true};

		public static void SaveXml<T>( string fileName, T data )
		{
			using (var writer = XmlWriter.Create( fileName, _xmlWriterSettings ))
			{
				InternalWriteXml( writer, typeof (T), data );
			}
		}

		public static void SaveXml( Stream stream, System.Type type, object data )
		{
			using (var writer = XmlWriter.Create( stream, _xmlWriterSettings ))
			{
				InternalWriteXml( writer, type, data );
			}
		}

		/// <summary>
		/// Serializes against typeof(T), not data.GetType(), so the declared type drives the XML
		/// produced.
		/// </summary>
		public static void SaveXml<T>( Stream stream, T data )
		{
			SaveXml( stream, typeof (T), data );
		}

		private static void InternalWriteXml( XmlWriter writer, System.Type type, object data )
		{
			var serializer = new XmlSerializer( type );
			serializer.Serialize( writer, data );
			// Flushing before Close pushes any buffered output into the file or stream.
			writer.Flush();
			writer.Close();
		}

		#endregion
	}
}
