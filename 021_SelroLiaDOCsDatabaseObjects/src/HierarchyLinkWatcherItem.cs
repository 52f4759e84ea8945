namespace SelroLia.DOCs.DatabaseObjects
{
	using RPC.Server;
	using Data;
	using Data.Notification;

	/// <summary>
	/// Объект, описывающий запись об объекте наблюдения за сущностью <see cref="HierarchyLink"/>, который хранится на сервере.
	/// </summary>
	public class HierarchyLinkWatcherItem : ObjectWatcherItem
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		/// <param name="writer">
		/// Интерфейс, через который можно направить уведомление наблюдателю.
		/// </param>
		/// <param name="watcherId">
		/// Идентификатор записи объекта наблюдения, который хранится на сервере.
		/// </param>
		/// <param name="type">
		/// Тип уведомления, которого ожидает клиент. Предполагается, что проверка клиента пройдена и от него принято значение типа заранее.
		/// </param>
		public HierarchyLinkWatcherItem(NotifyWriter<NotificationData> writer, int watcherId, NotificationType type)
			: base(writer, watcherId, type)
		{
		}

		/// <summary>
		/// Уведомить.
		/// </summary>
		/// <param name="info">
		/// Информация для уведомления.
		/// </param>
		public override void Notify(NotificationInfo info)
		{
			// Any other notification type is ignored, and nothing is written to the client.
			if (info is HierarchyLinkNotification notification)
			{
				// WatcherId and Type come from this watcher, not from the notification. ObjectId
				// and ParentId are copied on top of the base fields, and without them the client
				// would get neither.
				var notificationData = new NotificationData(WatcherId, Type, notification.ReferenceId,
					notification.ChangeType, notification.ClientView)
				{
					ObjectId = notification.ObjectId,
                    ParentId = notification.ParentId
                };
				Writer.Write(notificationData);
			}
		}
	}
}
