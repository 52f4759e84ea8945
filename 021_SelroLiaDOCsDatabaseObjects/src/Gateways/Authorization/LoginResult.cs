namespace SelroLia.DOCs.DatabaseObjects.Gateways.Authorization
{
	using System;

	/// <summary>
	/// Представляет результат входа в систему.
	/// </summary>
	public class LoginResult
	{
		/// <summary>
		/// Leaves Successful false; only Empty uses it.
		/// </summary>
		private LoginResult(int userId, int hostId)
		{
			UserId = userId;
			HostId = hostId;
		}

		/// <summary>
		/// Создаёт экземпляр класса <see cref="LoginResult"/>.
		/// </summary>
		/// <param name="userId">Идентификатор пользователя.</param>
		/// <param name="userGuid">Глобальный идентификатор пользователя.</param>
		/// <param name="userFullName">Полное имя пользователя.</param>
		/// <param name="hostId">Идентификатор рабочей станции.</param>
		/// <param name="clientViewId">Идентификатор представления клиента.</param>
		/// <param name="sharedWorkspace">Общее рабочее место.</param>
		public LoginResult(int userId, Guid userGuid, string userFullName, int hostId, int clientViewId, bool sharedWorkspace)
			: this(userId, hostId)
		{
			UserGuid = userGuid;
			UserFullName = userFullName;
			ClientViewId = clientViewId;
			SharedWorkspace = sharedWorkspace;
			// Set whenever a user was found, even if the workspace lookup returned zero ids.
			Successful = true;
		}

		/// <summary>
		/// Создаёт экземпляр класса <see cref="LoginResult"/>.
		/// </summary>
		/// <param name="userGuid">Глобальный идентификатор пользователя.</param>
		public LoginResult(Guid userGuid)
		{
			UserGuid = userGuid;
			// Only UserGuid is set; UserId, HostId and ClientViewId stay 0, unlike Empty which
			// uses -1.
			Successful = true;
		}

		/// <summary>
		/// Получает пустой результат входа в систему.
		/// </summary>
		public static LoginResult Empty { get; } = new LoginResult(LoginGateway.UnknownUserId, LoginGateway.UnknownHostId);

		/// <summary>
		/// Получает значение, показывающее, был ли вход в систему успешным.
		/// </summary>
		public bool Successful { get; }

		/// <summary>
		/// Получает идентификатор вошедщего пользователя.
		/// </summary>
		public int UserId { get; }

		/// <summary>
		/// Получает глобальный идентификатор вошедщего пользователя.
		/// </summary>
		public Guid UserGuid { get; }

		/// <summary>
		/// Получает полное имя вошедщего пользователя.
		/// </summary>
		public string UserFullName { get; }

		/// <summary>
		/// Получает идентификатор рабочей станции.
		/// </summary>
		public int HostId { get; }

		/// <summary>
		/// Получает идентификатор представления клиента.
		/// </summary>
		public int ClientViewId { get; }

		/// <summary>
		/// Получает значение, показывающее, является ли рабочее место общим.
		/// </summary>
		public bool SharedWorkspace { get; }
	}
}
