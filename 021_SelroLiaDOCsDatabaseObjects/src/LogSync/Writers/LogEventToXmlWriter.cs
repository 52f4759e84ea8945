/*
 * Serializes log records into a stream as one XML document whose EventLog root holds one
 * EventLogRecord element per record. The root element is opened in the constructor and closed in
 * Close, so Close must follow the last WriteLogRecord for the output to be well formed.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Writers
{
	internal class LogEventToXmlWriter : ILogRecordsWriter
	{
		/// <summary>
		/// The single empty qualified name keeps the serializer from adding xsi and xsd namespace
		/// declarations to each record element.
		/// </summary>
		private static readonly XmlSerializerNamespaces emptyNamespaces = new XmlSerializerNamespaces( new[] { XmlQualifiedName.Empty } );
		private static readonly XmlSerializer           _xmlSerializer = new XmlSerializer( typeof( EventLogRecord ) );

		private readonly XmlWriter _xmlWriter;

		public LogEventToXmlWriter( Stream exportStream )
		{
			if( exportStream == null )
			{
				throw new System.ArgumentNullException( nameof(exportStream) );
			}

			_xmlWriter = XmlWriter.Create( exportStream, XmlHelper.CreateWriterSettings() );

			InitWriter();
		}

		private void InitWriter()
		{
			_xmlWriter.WriteStartElement( "EventLog" );
		}

		public void Close()
		{
			_xmlWriter.WriteEndElement();
			_xmlWriter.Flush();
			_xmlWriter.Close();
		}

		public void WriteLogRecord( EventLogRecord logRecord )
		{
			// Each call writes one record element inside the open root, and the static serializer
			// is reused for every record.
			_xmlSerializer.Serialize( _xmlWriter, logRecord, emptyNamespaces );
		}

		public void Dispose()
		{
			_xmlWriter?.Dispose();
		}
	}
}
