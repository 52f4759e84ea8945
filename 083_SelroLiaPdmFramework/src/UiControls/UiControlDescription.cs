/*
 * Describes a UI control by type and GUID and turns it into XML text and back with XmlSerializer.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace SelroLia.PdmFramework.UiControls
{
	
	[Serializable]
	public class UiControlDescription
	{
		public UiType UiType { get; set; }
		public Guid Guid { get; set; }

		/// <summary>
		/// Builds a new serializer on each call; malformed XML makes Deserialize throw
		/// InvalidOperationException.
		/// </summary>
		public static UiControlDescription Deserialize(string xml)
		{
			var serializer = new XmlSerializer(typeof(UiControlDescription));
			using(var reader = new StringReader(xml))
			{
				return (UiControlDescription)serializer.Deserialize(reader);
			}
		}

		/// <summary>
		/// StringWriter reports UTF-16, so the XML declaration in the result names utf-16 as its
		/// encoding.
		/// </summary>
		public string Serialize()
		{
			var serializer = new XmlSerializer(typeof(UiControlDescription));
			using(var writer = new StringWriter())
			{
				serializer.Serialize(writer, this);
				return writer.ToString();
			}
		}
	}

}
