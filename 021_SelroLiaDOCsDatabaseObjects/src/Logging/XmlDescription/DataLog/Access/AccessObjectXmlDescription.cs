/*
 * Describes one access entry for the data log as an AccessObject XML element. Several identifiers
 * are wrapped in ValueElement, which writes the value as element text and adds a Modified
 * attribute when the key it was built from changed. The read-only Specified properties follow the
 * XmlSerializer convention: each GUID member, plain or wrapped, is written only when it is not
 * Guid.Empty.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.DatabaseObjects.Logging.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access
{
	[Serializable]
	[XmlRoot("AccessObject")]
	public class AccessObjectXmlDescription
	{
		[XmlAttribute("New")]
		public bool IsNew { get; set; }

		public string AccessTypeID { get; set; }

		[XmlElement("AccessGroupGuid")]
		public ValueElement<Guid, int> AccessGroupGuid { get; set; }

		[XmlElement("UserGuid")]
		public ValueElement<Guid, int> UserGuid { get; set; }

		public Guid ReferenceGuid { get; set; }

		[XmlElement("ObjectGuid")]
		public ValueElement<Guid, int> ObjectGuid { get; set; }

		public Guid StageGuid { get; set; }

		public Guid LinkTypeGuid { get; set; }

		public Guid LinkGuid { get; set; }

		[XmlElement("AccessDirection")]
		public ValueElement<string, int> AccessDirection { get; set; }

		public Guid xAuthorGuid { get; set; }

		public Guid xReferenceGuid { get; set; }

		public Guid xObjectGuid { get; set; }

		public Guid xAccessObjectGuid { get; set; }

		public Guid xReferenceAuthorGroupGuid { get; set; }

        /// <summary>
        /// Like AccessDirection, StartDate and EndDate have no Specified companion.
        /// </summary>
        public ValueElement<string, DateTime?> StartDate { get; set; }

        public ValueElement<string, DateTime?> EndDate { get; set; }

        [XmlAttribute("Deleted")]
		public bool Delete { get; set; }

        public string InheritedFrom { get; set; }

        /// <summary>
        /// Checks the wrapped Value, not the Modified flag, so a GUID that did not change is still
        /// written as long as it is non-empty.
        /// </summary>
        [XmlIgnore]
		public bool AccessGroupGuidSpecified { get { return AccessGroupGuid.Value != Guid.Empty; } }
		[XmlIgnore]
		public bool UserGuidSpecified { get { return UserGuid.Value != Guid.Empty; } }
		[XmlIgnore]
		public bool ReferenceGuidSpecified { get { return ReferenceGuid != Guid.Empty; } }
		[XmlIgnore]
		public bool ObjectGuidSpecified { get { return ObjectGuid.Value != Guid.Empty; } }
		[XmlIgnore]
		public bool StageGuidSpecified { get { return StageGuid != Guid.Empty; } }
		[XmlIgnore]
		public bool LinkTypeGuidSpecified { get { return LinkTypeGuid != Guid.Empty; } }
		[XmlIgnore]
		public bool LinkGuidSpecified { get { return LinkGuid != Guid.Empty; } }
		[XmlIgnore]
		public bool xAuthorGuidSpecified { get { return xAuthorGuid != Guid.Empty; } }
		[XmlIgnore]
		public bool xReferenceGuidSpecified { get { return xReferenceGuid != Guid.Empty; } }
		[XmlIgnore]
		public bool xAccessObjectGuidSpecified { get { return xAccessObjectGuid != Guid.Empty; } }
		[XmlIgnore]
		public bool xReferenceAuthorGroupGuidSpecified { get { return xReferenceAuthorGroupGuid != Guid.Empty; } }
		[XmlIgnore]
		public bool xObjectGuidSpecified { get { return xObjectGuid != Guid.Empty; } }


		public AccessObjectXmlDescription()
		{ }


		/// <summary>
		/// Pairs a written value with a change flag. TValue goes into the XML, while TKey is only
		/// compared and never stored.
		/// </summary>
		public class ValueElement<TValue, TKey>{
		    public ValueElement()
		    { }
		    public ValueElement(TValue value, TKey newValue, TKey oldValue)
		    {
		        Value = value;
		        // Modified is true when the new and old keys differ by Equals. Example: new key 12
		        // with old key 7 gives true; 12 with 12 gives false.
		        IsNew = !(newValue.Equals(oldValue));
		    }
		    [XmlAttribute("Modified")]
		    public bool IsNew { get; set; }
		    [XmlText]
		    public TValue Value { get; set; }
		}
	}
}
