using System;

namespace SelroLia.DOCs.Model.Logging
{
	/// <summary>
	/// Read-only view of one access-right record from an event description; every value is read
	/// from the wrapped XML object on each access.
	/// </summary>
	public class AccessObjectLogDescription
	{
		private readonly AccessObjectXmlDescription _accessObjectXmlDescription;

		/// <summary>
		/// A null description is rejected here so that no property can meet a null later.
		/// </summary>
		internal AccessObjectLogDescription(AccessObjectXmlDescription accessObjectXmlDescription)
		{
			_accessObjectXmlDescription = accessObjectXmlDescription ?? throw new ArgumentNullException(nameof(accessObjectXmlDescription));
		}

		/// <summary>
		/// Тип доступа.
		/// </summary>
		public String AccessTypeID => _accessObjectXmlDescription.AccessTypeID;

		/// <summary>
		/// GUID группы доступа.
		/// </summary>
		public Guid AccessGroupGuid => _accessObjectXmlDescription.AccessGroupGuid;

		/// <summary>
		/// GUID пользователя.
		/// </summary>
		public Guid UserGuid => _accessObjectXmlDescription.UserGuid;

		/// <summary>
		/// GUID справочника (записи).
		/// </summary>
		public Guid ReferenceGuid => _accessObjectXmlDescription.ReferenceGuid;

		/// <summary>
		/// GUID объекта справочника.
		/// </summary>
		public Guid ObjectGuid => _accessObjectXmlDescription.ObjectGuid;

		/// <summary>
		/// GUID состояния.
		/// </summary>
		public Guid StageGuid => _accessObjectXmlDescription.StageGuid;

		/// <summary>
		/// GUID типа связи отслеживаемого объекта.
		/// </summary>
		public Guid LinkTypeGuid => _accessObjectXmlDescription.LinkTypeGuid;

		/// <summary>
		/// GUID записи связи справочников для отслеживаемого объекта.
		/// </summary>
		public Guid LinkGuid => _accessObjectXmlDescription.LinkGuid;

		/// <summary>
		/// Возможные значения: None (отслеживание прав на дочерние объекты), ToChildren (отслеживание прав на предков),
		/// Both (отслеживание прав на дочерние объекты и на предков).
		/// </summary>
		public String AccessDirection => _accessObjectXmlDescription.AccessDirection;

		/// <summary>
		/// GUID автора записи.
		/// </summary>
		public Guid xAuthorGuid => _accessObjectXmlDescription.xAuthorGuid;

		/// <summary>
		/// GUID справочника в котором находится dAccessObject.
		/// </summary>
		public Guid xReferenceGuid => _accessObjectXmlDescription.xReferenceGuid;

		/// <summary>
		/// GUID объекта, для которого выдано право доступа.
		/// </summary>
		public Guid xObjectGuid => _accessObjectXmlDescription.xObjectGuid;

		/// <summary>
		/// GUID записи сведений о праве доступа (dAccessObject).
		/// </summary>
		public Guid xAccessObjectGuid => _accessObjectXmlDescription.xAccessObjectGuid;

		/// <summary>
		/// GUID записи на группу авторов справочника (dReferenceAuthorGroup).
		/// </summary>
		public Guid xReferenceAuthorGroupGuid => _accessObjectXmlDescription.xReferenceAuthorGroupGuid;

		/// <summary>
		/// True when the event records removal of the access right rather than its grant.
		/// </summary>
		public Boolean Deleted => _accessObjectXmlDescription.Delete;

		/// <summary>
		/// Kept as raw text as received from the event description.
		/// </summary>
		public String InheritedFrom => _accessObjectXmlDescription.InheritedFrom;
	}
}
