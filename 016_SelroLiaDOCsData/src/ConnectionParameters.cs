using System;
using System.Runtime.Serialization;
using System.Security;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Параметры подключения клиента
	/// </summary>
	[DataContract]
	public class ConnectionParameters
	{
		/// <summary>
		/// Id сессии пользователя
		/// </summary>
		/// <remarks>При первичном подключении Id пуст, после подключения клиент получает назначенный сессии Id</remarks>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual Guid SessionId { get; set; }

		#region Параметры Аутентификации

		/// <summary>
		/// Использовать Windows Аутентификацию
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual bool WindowsAuthentication { get; set; }

		/// <summary>
		/// Login and Password use explicit backing fields, so any checks added to their setters
		/// also run when DataContractSerializer fills the object, because the serializer calls the
		/// property setters.
		/// </summary>
		string login;

		/// <summary>
		/// Регистрационное имя пользователя
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual string Login
		{
			get { return login; }

			set
			{
				login = value;
			}
		}

		string password;

		/// <summary>
		/// Пароль для входа в систему
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual string Password
		{
			get { return password; }

			set
			{
				password = value;
			}
		}

		/// <summary>
		/// Хост клиента
		/// </summary>
		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual string Host { get; set; }
		#endregion

		/// <summary>
		/// Версия интерфейса
		/// </summary>
		[DataMember( Order = 6, EmitDefaultValue = false )]
		public virtual int ContractVersion { get; set; }

		/// <summary>
		/// Клиентское приложение
		/// </summary>
		[DataMember( Order = 7, EmitDefaultValue = false )]
		public virtual ClientApplicationType ClientApplication { get; set; }

		/// <summary>
		/// Версия клиентского приложения
		/// </summary>
		[DataMember( Order = 8, EmitDefaultValue = false )]
		public virtual string ClientVersion { get; set; }

		/// <summary>
		/// Sid пользователя
		/// </summary>
		[DataMember( Order = 9, EmitDefaultValue = false )]
		public virtual string Sid { get; set; }

		#region Hardware

		/// <summary>
		/// Идентификатор конфигурации "железа"
		/// </summary>
		[DataMember( Order = 10, EmitDefaultValue = false )]
		public virtual Guid ConfigurationGuid { get; set; }

		/// <summary>
		/// Подключение выполняется веб-сервером
		/// </summary>
		[DataMember( Order = 11, EmitDefaultValue = false )]
		public virtual bool IsWebServer { get; set; }

		/// <summary>
		/// Протоколировать сессию
		/// </summary>
		[DataMember( Order = 12, EmitDefaultValue = false, IsRequired = false )]
		public virtual bool UseSessionLog { get; set; } = true;

		#endregion

		/// <summary>
		/// Токен аутентификации сервиса аутентификации
		/// </summary>
		[DataMember( Order = 13, EmitDefaultValue = false )]
		public virtual string AccessToken { get; set; }

		/// <summary>
		/// MAC-адрес сетевого адаптера клиента
		/// </summary>
		[DataMember( Order = 14, EmitDefaultValue = false )]
		public virtual string MacAddress { get; set; }


		/// <summary>
		/// Токен OpenID
		/// </summary>
		[DataMember( Order = 15, EmitDefaultValue = false )]
		public virtual string OpenIdToken { get; set; }


		/// <summary>
		/// Only Host, MacAddress and Login are written out. Password and the tokens are left out of
		/// this text, so keep them out when adding fields here.
		/// </summary>
		public override string ToString()
		{
			// Null members concatenate as empty text, so this never throws on an unfilled object.
			return "ConnectionParameters: Host=" + Host + " MacAddress=" + MacAddress + " Login=" + Login;
		}
	}
}
