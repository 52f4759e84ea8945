/*
 * Data-log entry for clearing access on an object; it adds no properties and its Init override
 * sets Action to "CLEAR_ACCESS".
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access
{
	[Serializable]
	[XmlRoot("Object")]
    public class ClearObjectAccessXmlDescription : DataLogBaseXMLDescription
    {
		#region Init
		protected override void Init()
		{
			Action = "CLEAR_ACCESS";
		}
		#endregion Init
    }
}
