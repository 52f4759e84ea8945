/*
 * Base for link-related DataLog descriptions, adding an optional ChildObject element under the
 * Object XML root.
 */
using System.Xml.Serialization;

using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	[System.Serializable]
	[XmlRoot("Object")]
	public abstract class DataLogLinkBaseXMLDescription : DataLogBaseXMLDescription
	{
		[XmlElement("ChildObject")]
		public ReferenceObjectElement ChildObject { get; set; }
	}
}
