namespace SelroLia.DOCs.DatabaseObjects
{
	using System;
	using Data;

	/// <summary>
	/// Класс-ключ, идентифицирующий наблюдателя за изменением прав доступа (атрибутов, типов объектов, справочников, критериев поиска, ...) для подписки.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("UserId={UserId}; Type={Type}")]
	public class AccessChangedNotificationWatchKey : WatchKey
	{
		/// <summary>
		/// Возвращает или задает тип уведомления.
		/// </summary>
		public NotificationType Type { get; }

		/// <summary>
		/// Возвращает или задает пользователя, за которым устанавливается наблюдаение.
		/// </summary>
		public int UserId { get; }

		/// <summary>
		/// When userId is omitted the key carries 0, and it then equals only other keys of the same
		/// type that also carry 0.
		/// </summary>
		public AccessChangedNotificationWatchKey(NotificationType type, int userId = 0)
		{
			this.Type = type;
			this.UserId = userId;
		}

		/// <summary>
		/// Возвращает хэш-код данного объекта.
		/// </summary>
		public override int GetHashCode()
		{
			// The hash uses exactly the two fields that Equals compares, so equal keys always land
			// in the same dictionary bucket.
			return HashCode.Combine(this.Type, this.UserId);
		}

		/// <summary>
		/// Возвращает значение, указывающее, равен ли данный объект другому объекту.
		/// </summary>
		/// <param name="obj">
		/// Другой объект, с которым следует сравнить данный объект.
		/// </param>
		public override bool Equals(object obj)
		{
			if (obj is AccessChangedNotificationWatchKey key)
			{
				return key.UserId == this.UserId && key.Type == this.Type;
			}

			// Any object that is not this key type is compared by the base WatchKey rule instead
			// of being rejected here.
			return base.Equals(obj);
		}

		/// <summary>
		/// Возвращает строку, которая представляет текущий ключ для подписки.
		/// </summary>
		/// <returns>
		/// Строка, которая представляет текущий ключ для подписки.
		/// </returns>
		public override string ToString()
		{
			// Renders as the type, then the user id in brackets. A key built without a user shows
			// 0 there.
			return string.Format("{0} [{1}]", this.Type, this.UserId);
		}
	}
}
