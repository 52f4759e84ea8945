/*
 * Describes one DataLog event as an XML document with root element Object, for storing in a log
 * record's description. The class is abstract, and the XmlInclude list registers each concrete
 * event type so that XmlSerializer can write and read them through this base type. Optional
 * elements are controlled by read-only companion properties named after them with a Specified
 * suffix, which XmlSerializer checks before writing each element. Derived types fill in their
 * defaults in Init, which the base constructor calls.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Data;

using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Stage;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	[Serializable]
	[XmlRoot("Object")]
	[XmlInclude(typeof(ObjectCreateXMLDescription))]
	[XmlInclude(typeof(ObjectUpdateXMLDescription))]
	[XmlInclude(typeof(ObjectDeleteXMLDescription))]
	[XmlInclude(typeof(ObjectCheckinXMLDescription))]
	[XmlInclude(typeof(ObjectCheckoutXMLDescription))]
	[XmlInclude(typeof(ObjectCheckoutUndoXMLDescription))]
	[XmlInclude(typeof(ObjectMoveToRecycleBinXMLDescription))]
	[XmlInclude(typeof(ObjectDeleteFromRecycleBinXMLDescription))]
	[XmlInclude(typeof(ObjectRestoreFromRecycleBinXMLDescription))]
	[XmlInclude(typeof(ObjectCreateLinkXMLDescription))]
	[XmlInclude(typeof(ObjectUpdateLinkXMLDescription))]
	[XmlInclude(typeof(ObjectDeleteLinkXMLDescription))]
	[XmlInclude(typeof(SignatureAddXMLDescription))]
	[XmlInclude(typeof(SignatureUpdateXMLDescription))]
	[XmlInclude(typeof(SignatureDeleteXMLDescription))]
	[XmlInclude(typeof(SignatureSetXMLDescription))]
	[XmlInclude(typeof(SignatureCreateNewVersionXMLDescription))]
	[XmlInclude(typeof(UpdateObjectStageXmlDescription))]
	[XmlInclude(typeof(SetObjectAccessXmlDescription))]
	[XmlInclude(typeof(ClearObjectAccessXmlDescription))]
	[XmlInclude(typeof(ObjectChangeOwnerXmlDescription))]
	[XmlInclude(typeof(ObjectDeleteVersionXMLDescription))]
	public abstract class DataLogBaseXMLDescription : IInternalStateDump
	{
		/// <summary>
		/// Called from the base constructor, so it runs before the body of any derived constructor;
		/// the property initializers of this class have already run by then.
		/// </summary>
		protected abstract void Init();

		/// <summary>
		/// Операция, запись DataLog
		/// </summary>
		[XmlAttribute("Action")]
		public string Action { get; set; }

		[XmlElement("User")]
		public UserElement User { get; set; }

		[XmlElement("ReferenceObject")]
		public ReferenceObjectElement ReferenceObject { get; set; }

		/// <summary>
		/// Является ли информация о классе объекта, записанной в записи DataLog
		/// </summary>
		[XmlIgnore]
		public bool ObjectClassSpecified => Action != "UPDATE_OBJECT";

		/// <summary>
		/// Starts as an empty element rather than null so that NomenclatureLinkedObjectSpecified
		/// can read its Name and Guid; it is written only if the name is non-empty or the Guid is
		/// not Guid.Empty. LinkedObject and LinkedObjectClass follow the same rule.
		/// </summary>
		[XmlElement("NomenclatureLinkedObject")]
		public ReferenceObjectElement NomenclatureLinkedObject { get; set; } = new ReferenceObjectElement();

		/// <summary>
		/// Является ли в записи сведения об объекте
		/// </summary>
		[XmlIgnore]
		public bool NomenclatureLinkedObjectSpecified =>
			!string.IsNullOrEmpty(NomenclatureLinkedObject.Name) || NomenclatureLinkedObject.Guid != Guid.Empty;

		[XmlElement("LinkedObject")]
		public ReferenceObjectElement LinkedObject { get; set; } = new ReferenceObjectElement();

		/// <summary>
		/// Является ли в записи сведения об объекте
		/// </summary>
		[XmlIgnore]
		public bool LinkedObjectSpecified =>
			!string.IsNullOrEmpty(LinkedObject.Name) || LinkedObject.Guid != Guid.Empty;

		/// <summary>
		/// Written only when Action is not "UPDATE_OBJECT", per ObjectClassSpecified; State and
		/// Stage follow the same rule through their own Specified properties.
		/// </summary>
		[XmlElement("ObjectClass")]
		public ObjectClassElement ObjectClass { get; set; }

		[XmlElement("LinkedObjectClass")]
		public ObjectClassElement LinkedObjectClass { get; set; } = new ObjectClassElement();

		/// <summary>
		/// Является ли в записи сведения о классе объекта
		/// </summary>
		[XmlIgnore]
		public bool LinkedObjectClassSpecified =>
			!string.IsNullOrEmpty(LinkedObjectClass.Name) || LinkedObjectClass.Guid != Guid.Empty;

		[XmlElement("Reference")]
		public ReferenceElement Reference { get; set; }

		[XmlElement("State")]
		public ReferenceDataObject.States State { get; set; }

		/// <summary>
		/// Является ли в записи сведения о статусе
		/// </summary>
		[XmlIgnore]
		public bool StateSpecified => Action != "UPDATE_OBJECT";

		[XmlElement("Stage")]
		public StagePropertiesXmlDescription Stage { get; set; }

		/// <summary>
		/// Является ли в записи сведения о статусе
		/// </summary>
		[XmlIgnore]
		public bool StageSpecified => Action != "UPDATE_OBJECT";

		/// <summary>
		/// Not serialized itself; StartDateString carries it in the XML.
		/// </summary>
		[XmlIgnore]
		public DateTime? StartDate { get; set; }

		[XmlElement("StartDate")]
		public string StartDateString
		{
			get
			{
				// A null date becomes an empty string, which makes StartDateStringSpecified false,
				// so no StartDate element is written; otherwise the short date pattern "d" of the
				// current culture is used.
				return StartDate != null
					? StartDate.Value.ToString("d", CultureInfo.CurrentCulture)
					: string.Empty;
			}
			set
			{
				// DateTime.Parse without a provider reads the text with the current culture's
				// rules, the same culture the getter formats with; an empty value throws
				// FormatException.
				StartDate = DateTime.Parse(value);
			}
		}

		/// <summary>
		/// Является ли в записи сведения об аннулировании
		/// </summary>
		[XmlIgnore]
		public bool StartDateStringSpecified => !string.IsNullOrEmpty(StartDateString);

		[XmlIgnore]
		public DateTime? EndDate { get; set; }

		/// <summary>
		/// Same scheme as StartDateString, applied to EndDate and EndDateStringSpecified.
		/// </summary>
		[XmlElement("EndDate")]
		public string EndDateString
		{
			get
			{
				return EndDate != null
					? EndDate.Value.ToString("d", CultureInfo.CurrentCulture)
					: string.Empty;
			}
			set
			{
				EndDate = DateTime.Parse(value);
			}
		}

		/// <summary>
		/// Является ли в записи сведения об аннулировании
		/// </summary>
		[XmlIgnore]
		public bool EndDateStringSpecified => !string.IsNullOrEmpty(EndDateString);

		protected DataLogBaseXMLDescription()
		{
			Init();
		}

		public virtual string GetDump()
		{
			// Builds a one-line description for diagnostics; null properties appear as empty text,
			// and nested elements are shown through their own ToString.
			return "Type: " + GetType().Name +
				   $";Action = {Action};" +
				   $"User = {User};" +
				   $"ReferenceObject = {ReferenceObject};" +
				   $"ObjectClass = {ObjectClass};" +
				   $"Stage = {Stage};" +
				   $"Reference = {Reference}" +
				   $"State = {State}" +
				   $"EndDate = {EndDate}";
		}
	}
}
