namespace SelroLia.DOCs.DatabaseObjects
{
	/// <summary>
	/// Объект уведомления об изменении прав доступа объекта.
	/// </summary>
	public class AccessChangeNotification : NotificationInfo
	{
		/// <summary>
		/// Возвращает или задает идентификатор пользователя, для которого изменились права доступа.
		/// </summary>
		public int UserId { get; }

		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		/// <param name="userId">
		/// Идентификатор пользователя, для которого изменились права доступа.
		/// Необходим для фильтрации уведомлений.
		/// </param>
		public AccessChangeNotification(int userId)
		{
			// The id is fixed at construction. Per the parameter note, it is what the
			// notifications are filtered by.
			this.UserId = userId;
		}
	}
}
