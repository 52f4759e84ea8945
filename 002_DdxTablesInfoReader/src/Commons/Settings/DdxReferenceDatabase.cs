using System;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace DdxTablesInfoReader.Commons.Settings
{
	/// <summary>
	/// Настройка подключения для считывания данных из базы данных.
	/// </summary>
	[Serializable]
	[DataContract]
	public class DdxReferenceDatabase
	{
		#region Свойства

		/// <summary>
		/// Идентефикатор платформы базы данных.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlAttribute("platform")]
		public virtual Int32 Platform
		{
			get;
			set;
		}

		/// <summary>
		/// Наименование сервера базы данных.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlAttribute("server")]
		public virtual String Server
		{
			get;
			set;
		}


		/// <summary>
		/// Наименование порта сервера базы данных.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlAttribute("port")]
		public virtual Int32 Port
		{
			get;
			set;
		} = 1434;


		/// <summary>
		/// Наименование базы данных.
		/// </summary>
		[DataMember(Order = 4, EmitDefaultValue = false)]
		[XmlAttribute("database")]
		public virtual String DatabaseName
		{
			get;
			set;
		}


		/// <summary>
		/// Пароль базы данных (редко, но бывает также нужен).
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		[XmlAttribute("databasepassword")]
		public virtual String DatabasePassword
		{
			get;
			set;
		}

		/// <summary>
		/// Логин пользователя базы данных.
		/// </summary>
		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlAttribute("user")]
		public virtual String User
		{
			get;
			set;
		}

		/// <summary>
		/// Пароль пользователя базы данных.
		/// </summary>
		[DataMember(Order = 7, EmitDefaultValue = false)]
		[XmlAttribute("password")]
		public virtual String Password
		{
			get;
			set;
		}

		/// <summary>
		/// Использовать учетные данные, предоставляемую ОС (Windows).
		/// </summary>
		[DataMember(Order = 9, EmitDefaultValue = false)]
		[XmlAttribute("useWindowsIdentity")]
		public virtual Boolean UseWindowsIdentity
		{
			get;
			set;
		} = true;


		/// <summary>
		/// Строковое представление экземпляра класса.
		/// </summary>
		/// <returns>Строковое представление экземпляра класса.</returns>
		public override String ToString()
		{
			StringBuilder sb = new StringBuilder("DdxReferenceDatabase: ");
			sb.Append(String.Format("Platform={0};", Platform))
				.Append("Server=" + Server + ";")
				.Append(String.Format("Port={0};", Port))
				.Append("DatabaseName=" + DatabaseName + ";")
				.Append("User=" + User + ";")
				.Append(String.Format("UseWindowsIdentity={0};", UseWindowsIdentity));

			return sb.ToString();
		}

		#endregion
	}
}
