using JetBrains.Annotations;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.InstanceFinder
{
	/// <summary>
	/// Класс представляющий собой информацию об установленных продуктах из семейства T-FLEX DOCs, которую возможно получить при помощи
	/// запросов к реесттру Windows.
	/// </summary>
	[DebuggerDisplay("Language: {Language}; Version:{Version}; InstanceName:{InstanceName}; ProductName:{ProductName}")]
	public class ConfigurationKeyInfo : IEquatable<ConfigurationKeyInfo>
	{
		/// <summary>
		/// Имя подраздела, содержащего информацию о номере версии программного компонента.
		/// </summary>
		private const string ProductVersionKeyName = "SetupProductVersion";
		/// <summary>
		/// Имя подраздела, содержащего информацию о папке, в которую программа была установлена.
		/// </summary>
		private const string SetupDirectoryKeyName = "SetupDirectory";
		/// <summary>
		/// Имя подраздела, содержащего информацию о имени экземпляра сервера.
		/// </summary>
		private const string SetupInstanceNameKeyName = "SetupInstanceName";
		/// <summary>
		/// Ключ реестра, содержащий информацию о продукте.
		/// </summary>
		public readonly RegistryKey Key;
		/// <summary>
		/// Имя продукта.
		/// </summary>
		[NotNull]
		public readonly string ProductName;
		/// <summary>
		/// Язык продукта.
		/// </summary>
		[NotNull]
		public readonly string Language;
		/// <summary>
		/// Номер версии продукта.
		/// </summary>
		[NotNull]
		public readonly string Version;
		/// <summary>
		/// Каталог установки.
		/// </summary>
		[NotNull]
		public readonly string SetupDirectory;
		/// <summary>
		/// Имя экземпляра сервера.
		/// </summary>
		[CanBeNull]
		public readonly string InstanceName;
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="key">Ключ реестра, содержащий информацию о продукте.</param>
		/// <param name="productName">Имя продукта.</param>
		/// <param name="language">Язык продукта.</param>
		/// <param name="version">Номер версии продукта.</param>
		/// <param name="setupDirectory">Каталог установки.</param>
		/// <param name="instanceName">Имя экземпляра сервера.</param>
		/// <param name="needCheckLanguage">Флаг, определяющий необходимо ли проверять вхождения имени экземпляра сервера
		/// в язык продукта с последующим его удалением в случае совпадений.</param>
		private ConfigurationKeyInfo([NotNull] RegistryKey key, [NotNull] string productName, [NotNull] string language, [NotNull] string version,
			[NotNull] string setupDirectory, [CanBeNull] string instanceName, bool needCheckLanguage)
		{
			// An empty instance name is skipped here because Contains with an empty string is
			// always true, which would trim every language.
			if (instanceName.IsNotNullOrEmpty() && language.IsNotNullOrEmpty())
			{
				// Only fresh registry reads ask for this check. UpdateValue passes false, so an
				// already trimmed language is not cut a second time.
				if (language.Contains(instanceName) && needCheckLanguage)
				{
					// Drops the instance name and one separator character from the end. For
					// example, language "ru_Srv1" with instance name "Srv1" gives 7 - (4 + 1) = 2,
					// so "ru". The match may lie anywhere in the language, but the tail is always
					// what gets removed.
					var length = language.Length - (instanceName.Length + 1);
					// Since the language contains the instance name, the length is at least -1. It
					// is -1 only when both strings are equal, and that case throws.
					if (length < 0)
					{
						throw new ArgumentException("language = '" + language + "'; instanceName = '" + instanceName + "'");
					}
					language = language.Substring(0, length);
				}
			}
			Key = key;
			ProductName = productName;
			Language = language;
			Version = version;
			SetupDirectory = setupDirectory;
			InstanceName = instanceName;
		}
		/// <summary>
		/// Обновить значение полей имени продукта и имени экземпляра сервера.
		/// </summary>
		/// <param name="instanceName">Имя экземпляра сервера.</param>
		/// <param name="productName">Имя продукта.</param>
		/// <returns>Новый экземпляр класса данных, полученных из реестра.</returns>
		[NotNull]
		public ConfigurationKeyInfo UpdateValue([CanBeNull] string instanceName = null, [CanBeNull] string productName = null) =>
			new ConfigurationKeyInfo(Key, productName ?? ProductName, Language, Version, SetupDirectory, instanceName ?? InstanceName, false);

		/// <summary>
		/// Получить полную информацию об установленных продуктах.
		/// </summary>
		/// <returns>Информация об установленных продуктах в виде списка данных извлеченных из реестра Windows с привязкой по продукту и языку.</returns>
		[NotNull]
		public static IEnumerable<ConfigurationKeyInfo> GetAllProductsKeys()
		{
			using (var softwareKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IxviVel"))
			{
				var wowSoftwareKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\IxviVel");
				// ToList runs the lazy queries while softwareKey is still open. Distinct merges
				// entries with equal values found under both the 64-bit view and the WOW6432Node
				// view. OpenSubKey gives null for a missing key, so with neither key present the
				// list is empty.
				return new[] { softwareKey, wowSoftwareKey }.SkipNulls().SelectMany(GetAllProductsKeys).Distinct().ToList();
			}
		}
		/// <summary>
		/// Получить информацию об установленных серверах.
		/// </summary>
		/// <returns>Информация об установленных серверах в виде списка данных извлеченных из реестра Windows с привязкой по продукту и языку.</returns>
		[NotNull]
		public static IEnumerable<ConfigurationKeyInfo> GetServerProductsKeys()
		{
			using (var softwareKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IxviVel"))
			{
				var wowSoftwareKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\IxviVel");
				return new[] { softwareKey, wowSoftwareKey }.SkipNulls().SelectMany(GetServerProductsKeys).Distinct().ToList();
			}
		}
		/// <summary>
		/// Получить информацию об установленных серверах.
		/// </summary>
		/// <param name="baseKey">Корневой ключ реестра производителя.</param>
		/// <returns>Информация об установленных серверах в виде списка данных извлеченных из реестра Windows с привязкой по продукту и языку.</returns>
		[NotNull]
		private static IEnumerable<ConfigurationKeyInfo> GetServerProductsKeys([NotNull] RegistryKey baseKey)
		{
			const string serverProductName = "T-FLEX DOCs Server";

			// The Length > 3 filter keeps Substring from throwing on short names. A product key
			// matches when it is the server name followed by exactly three characters, e.g.
			// "T-FLEX DOCs Server 17" loses " 17" and matches.
			return baseKey.GetSubKeyNames().Where(x => x.Length > 3).Where(x => x.Substring(0, x.Length - 3) == serverProductName)
										   .SelectMany(x => GetAllProductLanguageKeys(baseKey.OpenSubKey(x), x));
		}
		/// <summary>
		/// Получить информацию об установленных продуктах.
		/// </summary>
		/// <param name="baseKey">Корневой ключ реестра производителя.</param>
		/// <returns>Информация об установленных продуктах в виде списка данных извлеченных из реестра Windows с привязкой по продукту и языку.</returns>
		[NotNull]
		private static IEnumerable<ConfigurationKeyInfo> GetAllProductsKeys([NotNull] RegistryKey baseKey) =>
			baseKey.GetSubKeyNames().SelectMany(x => GetAllProductLanguageKeys(baseKey.OpenSubKey(x), x));
		/// <summary>
		/// Получить информацию об установленных языках по текущему продукту.
		/// </summary>
		/// <param name="baseKey">Ключ реестра продукта.</param>
		/// <param name="productName">Имя продукта.</param>
		/// <returns>Информация об установленных продуктах в виде списка данных извлеченных из реестра Windows с привязкой по языку.</returns>
		[NotNull]
		private static IEnumerable<ConfigurationKeyInfo> GetAllProductLanguageKeys([NotNull] RegistryKey baseKey, [NotNull] string productName)
		{
			// Results are produced lazily, one per language subkey, so baseKey has to stay open
			// until the caller finishes enumerating.
			foreach (var language in baseKey.GetSubKeyNames())
			{
				var subKey = baseKey.OpenSubKey(language);
				// A missing registry value gives null here, and that null is stored as is.
				var productVersion = subKey.GetValue(ProductVersionKeyName)?.ToString();
				var setupDirectory = subKey.GetValue(SetupDirectoryKeyName)?.ToString();
				var setupInstanceName = subKey.GetValue(SetupInstanceNameKeyName)?.ToString();

				yield return new ConfigurationKeyInfo(subKey, productName, language, productVersion, setupDirectory, setupInstanceName, true);
			}
		}
		/// <summary>
		/// Сравнение с другим объектом, по разнице в полях.
		/// Возвращает true, если объект <paramref name="other"/> равен текущему объекту.
		/// </summary>
		/// <param name="other">Сравниваемый объект.</param>
		/// <returns>true, если объект <paramref name="other"/> равен текущему объекту, иначе - false.</returns>
		public bool Equals(ConfigurationKeyInfo other)
		{
			if (other is null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Key takes no part in equality, so the same component read through different registry
			// keys compares equal. The string comparisons are ordinal and case-sensitive.
			return string.Equals(ProductName, other.ProductName) && string.Equals(Language, other.Language) && string.Equals(Version, other.Version) &&
				   string.Equals(SetupDirectory, other.SetupDirectory) && string.Equals(InstanceName, other.InstanceName);
		}
		/// <summary>
		/// Сравнение с другим объектом, по разнице в полях.
		/// Возвращает true, если <paramref name="obj"/> и этот экземпляр являются объектами одного типа и представляют одно и то же значение.
		/// </summary>
		/// <param name="obj">Сравниваемый объект.</param>
		/// <returns>true, если <paramref name="obj"/> и этот экземпляр являются объектами одного типа
		/// и представляют одно и то же значение, иначе - false.</returns>
		public override bool Equals(object obj)
		{
			if (obj is null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// The exact type check means an instance of a derived class never equals an instance
			// of this class.
			return obj.GetType() == GetType() && Equals((ConfigurationKeyInfo)obj);
		}
		/// <summary>
		/// Получить хэш-код.
		/// </summary>
		/// <returns>Хэш-код.</returns>
		public override int GetHashCode() => ((((ProductName != null ? ProductName.GetHashCode() : 0) * 397 ^ (Language != null ? Language.GetHashCode() : 0)) * 397 ^
			(Version != null ? Version.GetHashCode() : 0)) * 397 ^ (SetupDirectory != null ? SetupDirectory.GetHashCode() : 0)) * 397 ^
				(InstanceName != null ? InstanceName.GetHashCode() : 0);
		/// <summary>
		/// Сравнение дву объектов, по разнице в полях.
		/// </summary>
		/// <param name="left">Левый объект сравнения.</param>
		/// <param name="right">Правый объект сравнения.</param>
		/// <returns>true, если правый и левый объекты равны, иначе - false.</returns>
		public static bool operator ==(ConfigurationKeyInfo left, ConfigurationKeyInfo right) => Equals(left, right);
		/// <summary>
		/// Сравнение дву объектов, по разнице в полях.
		/// </summary>
		/// <param name="left">Левый объект сравнения.</param>
		/// <param name="right">Правый объект сравнения.</param>
		/// <returns>true, если правый и левый объекты не равны, иначе - false.</returns>
		public static bool operator !=(ConfigurationKeyInfo left, ConfigurationKeyInfo right) => !Equals(left, right);
	}
}
