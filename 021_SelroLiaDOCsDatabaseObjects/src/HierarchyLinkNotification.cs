namespace SelroLia.DOCs.DatabaseObjects
{
	using Data;

	/// <summary>
	/// Класс, описывающий уведомление с информацией об изменении состояния объекта вставки в иерархии.
	/// </summary>
	public class HierarchyLinkNotification : ObjectNotification
	{
		/// <summary>
		/// Идентификатор объекта-родителя.
		/// </summary>
		public readonly int ParentId;

		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		/// <param name="referenceId">
		/// Идентификатор справочника, в котором изменился объект.
		/// </param>
		/// <param name="objectId">
		/// Идентификатор объекта справочника, который изменился.
		/// </param>
		/// <param name="parentId">
		/// Идентификатор объекта-родителя.
		/// </param>
		/// <param name="changeType">
		/// Тип произошедшего изменения объекта справочника.
		/// </param>
		/// <param name="clientView">
		/// Номер вида, который является идентификатором клиента, установившего изменение. 0 (ноль) -- не является идентификатором клиента.
		/// </param>
		public HierarchyLinkNotification(int referenceId, int objectId, int parentId, ChangeType changeType, int clientView)
			: base(referenceId, objectId, changeType, clientView)
		{
			// ParentId is the only field added over ObjectNotification. Reference, object, change
			// type and client view go to the base constructor. A clientView of 0 means no client
			// made the change.
			ParentId = parentId;
		}
	}
}
