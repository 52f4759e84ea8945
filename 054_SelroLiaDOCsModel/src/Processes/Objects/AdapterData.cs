/*
 * Wraps an adapter's own XML in one Data element and turns it into a string and back through
 * DataAdapterXmlHelper. Subclasses read and write only the content inside that element. Serialize
 * returns an empty string for an adapter that writes nothing.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;

#pragma warning disable CS1591

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal abstract class AdapterData : IXmlSerializable
	{
		private const string _dataString = "Data";
		
		/// <summary>
		/// This is the output of an adapter with no content, computed once; Serialize treats any
		/// output equal to it as carrying no data.
		/// </summary>
		private static readonly string _emptyDataString = DataAdapterXmlHelper.Write(new EmptyAdapterData());

		#region Write

		public string Serialize()
		{
			string xml = DataAdapterXmlHelper.Write(this);

			return xml == _emptyDataString ? string.Empty : xml;
		}

		#endregion
		#region Read

		public void Deserialize(string data)
		{
			DataAdapterXmlHelper.Read(data, this);
		}
		
		#endregion
		#region IXmlSerializable
		
		#region GetSchema
		
		public XmlSchema GetSchema()
		{
			return null;
		}
		
		#endregion
		#region ReadXml
		
		public void ReadXml(XmlReader reader)
		{
			// An empty Data element, or a reader on some other element, is left unconsumed, so
			// ReadXmlCore runs only on a non-empty Data element.
			if (reader.IsEmptyElement || reader.Name != _dataString)
			{
				return;
			}
			
			reader.ReadStartElement(_dataString);

			ReadXmlCore(reader);
			
			reader.ReadEndElement();
		}
		
		protected abstract void ReadXmlCore(XmlReader reader);
		
		#endregion
		#region WriteXml

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(_dataString);

			WriteXmlCore(writer);

			writer.WriteEndElement();
		}

		protected abstract void WriteXmlCore(XmlWriter writer);
		
		#endregion
		
		#endregion

		private sealed class EmptyAdapterData : AdapterData
		{
			protected override void ReadXmlCore(XmlReader reader)
			{
			}
			
			protected override void WriteXmlCore(XmlWriter writer)
			{
			}
		}
	}
}
