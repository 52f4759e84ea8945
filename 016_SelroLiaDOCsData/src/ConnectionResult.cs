using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Collections;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Результат подключения клиента
	/// </summary>
	[DataContract]
	public class ConnectionResult
	{

		#region Параметры подключения
		
		/// <summary>
		/// Id сессии
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual Guid SessionId { get; set; }

		/// <summary>
		/// Версия интерфейса
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual int ContractVersion { get; set; }

		/// <summary>
		/// Серверное приложение
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual ServerType Server { get; set; }

		/// <summary>
		/// Версия серверного приложения
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual string ServerVersion { get; set; }

		#endregion

		/// <summary>
		/// Время создания сессии
		/// </summary>
		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual long EvaluationTicks { get; set; }

		/// <summary>
		/// Конфигурация, с которой запущен сервер
		/// </summary>
		[DataMember( Order = 6, EmitDefaultValue = false )]
		public virtual ClientConfiguration Configuration { get; set; }

		/// <summary>
		/// Версия, доступная для обновления
		/// </summary>
		[DataMember( Order = 7, EmitDefaultValue = false )]
		public virtual string UpdateVersion { get; set; }

		/// <summary>
		/// Требуется запрос на обновление
		/// </summary>
		[DataMember( Order = 8, EmitDefaultValue = false )]
		public virtual bool UpdateRequestRequired { get; set; }

		/// <summary>
		/// Имя БД
		/// </summary>
		[DataMember( Order = 9, EmitDefaultValue = false )]
		public virtual string InstanceName { get; set; }

		/// <summary>
		/// Полнотекстовый поиск подключен
		/// </summary>
		[DataMember( Order = 10, EmitDefaultValue = false )]
		public virtual bool FullTextSearchEnabled { get; set; }

		/// <summary>
		/// Адрес сервера каталогов
		/// </summary>
		[DataMember( Order = 11, EmitDefaultValue = false )]
		public virtual string LdapUrl { get; set; }

		/// <summary>
		/// Идентификатор пользователя в домене
		/// </summary>
		[DataMember( Order = 12, EmitDefaultValue = false )]
		public virtual string DomainUserId { get; set; }

		/// <summary>
		/// Like every member here, EmitDefaultValue = false means false is not sent, and the
		/// receiver reads a missing member as false.
		/// </summary>
		[DataMember( Order = 13, EmitDefaultValue = false )]
		public virtual bool SessionKeepAlive { get; set; }
	}
}
