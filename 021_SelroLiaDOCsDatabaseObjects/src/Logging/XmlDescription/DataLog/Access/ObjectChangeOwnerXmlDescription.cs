/*
 * Data-log entry for a change of an object's owner, written with XML root "Object". Its Init
 * override sets Action to "CHANGE_OWNER".
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access
{
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectChangeOwnerXmlDescription : DataLogBaseXMLDescription
	{
		#region Properties

		/// <summary>
		/// The new owner, serialized as an "Owner" element holding the user's name and GUID.
		/// </summary>
		[XmlElement("Owner")]
		public UserElement Owner { get; set; }

		#endregion Properties

		#region Init
		protected override void Init()
		{
			Action = "CHANGE_OWNER";
		}
		#endregion Init
	}
}
