using System.Linq;

using SelroLia.DOCs.Data;

using ServerNotificationType = SelroLia.DOCs.Data.NotificationType;

namespace SelroLia.DOCs.Model.Notification
{
	/// <summary>
	/// Событие, об изменениях которого уведомляет сервер подписчиков модели.
	/// </summary>
	public enum NotificationType
	{
		/// <summary>Создан объект.</summary>
		ObjectCreated,
		/// <summary>Изменён объект.</summary>
		ObjectChanged,
		/// <summary>Удалён объект.</summary>
		ObjectDeleted,
		/// <summary>Изменён справочник.</summary>
		ReferenceChanged,
		/// <summary>Изменён каталог справочников.</summary>
		ReferenceCatalogChanged,
		/// <summary>Изменены права доступа.</summary>
		AccessChanged,
	}

	internal static class NotificationTypeExtensions
	{
		/// <summary>
		/// The server's watch for the event on the given objects: the created objects of a parent
		/// are its hierarchy items; other object events watch the objects themselves, or all the
		/// objects of a reference when only the reference is given.
		/// </summary>
		public static ServerNotificationType ToServer(this NotificationType type, ObjectKeyCollection objects)
		{
			bool wholeReferences = objects == null || objects.All(o => o.ObjectId == 0);

			switch (type)
			{
				case NotificationType.ReferenceCatalogChanged:
					return ServerNotificationType.ReferenceCatalog;
				case NotificationType.AccessChanged:
					return ServerNotificationType.AccessRights;
				case NotificationType.ObjectCreated:
					return wholeReferences ? ServerNotificationType.AllObjects : ServerNotificationType.HierarchyItems;
				default:
					return wholeReferences ? ServerNotificationType.AllObjects : ServerNotificationType.Objects;
			}
		}
	}
}
