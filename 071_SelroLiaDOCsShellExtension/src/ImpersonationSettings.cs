using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.ShellExtension
{
	/// <summary>
	/// Параметры доступа к документу
	/// </summary>
	[DataContract, KnownType(typeof(ImpersonationSettings))]
	public class ImpersonationSettings
	{
		/// <summary>
		/// Имя сетевого ресурса
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlAttribute("server")]
		public virtual string Server
		{
			// Server is passed as the domain argument when an Impersonation is built from these
			// settings.
			get;
			set;
		}
		/// <summary>
		/// Логин
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlAttribute("user")]
		public virtual string User
		{
			get;
			set;
		}
		/// <summary>
		/// Пароль
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlAttribute("password")]
		public virtual string Password 
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Предоставляет методы расширения для класса <see cref="ImpersonationSettings"/>
	/// </summary>
	public static class ImpersonationSettingsExtensions
	{
		/// <summary>
		/// Инициализирует <see cref="Impersonation"/> на основе <paramref name="settings"/>
		/// </summary>
		/// <param name="settings">Параметры доступа к сетевым ресурсам</param>
		/// <returns>Возвращает <c>true</c> , если для доступа к документу необходима аутентификация в сетевом ресурсе</returns>
		public static bool IsNetworkImpersonation(this ImpersonationSettings settings)
		{
			// Only a non-empty Server marks settings as needing network impersonation; User and
			// Password alone do not count.
			return (settings != null) && !string.IsNullOrEmpty(settings.Server);
		}
	}
}
