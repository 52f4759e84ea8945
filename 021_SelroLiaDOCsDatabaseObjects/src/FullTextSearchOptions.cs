namespace SelroLia.DOCs.DatabaseObjects
{
	using System;
	using System.Diagnostics;
	using System.Reflection;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Helpers.Configuration;

	/// <summary>
	/// Настройки полнотекстового поиска.
	/// </summary>
	[DebuggerDisplay("FullTextSearchOptions: HttpMaxContentLength={HttpMaxContentLength}")]
	public static class FullTextSearchOptions
	{
		#region Константы значений по умолчанию

		/// <summary>
		/// Значение по умолчанию ограничения на длину текста ответа для запросов к серверу полнотекстового поиска, МБ.
		/// </summary>
		private const int HttpMaxContentLengthDefault = 100;

		#endregion

		#region Поля свойств

		/// <summary>
		/// Значение ограничения на длину текста ответа для запросов к серверу полнотекстового поиска, МБ.
		/// </summary>
		private static int _httpMaxContentLength = 100;

		#endregion

		#region Свойства

		/// <summary>
		/// Возвращает или задает ограничение на длину текста ответа для запросов к серверу полнотекстового поиска, МБ.
		/// </summary>
		/// <remarks>
		/// В конфигурации может быть задано в параметре:
		/// <code language="XML">
		/// &lt;add key="FullTextSearchHttpMaxContentLength" value="100"/&gt;
		/// </code>
		/// <see cref="InitFromAppConfiguration"/>.
		/// </remarks>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Значение &lt;paramref name="value"/&gt; должно быть положительным.
		/// </exception>
		public static int HttpMaxContentLength
		{
			// The value is in megabytes: 100 means 100 MB, not bytes.
			get => _httpMaxContentLength;
			set
			{
				// Zero and negative values are rejected. The stored value stays as it was when the
				// setter throws.
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException(nameof(value));
				}
				
				_httpMaxContentLength = value;
			}
		}
		#endregion

		#region Методы

		/// <summary>
		/// Инициализирует настройки из параметров конфигурации.
		/// </summary>
		/// <param name="assembly">
		/// Сборка, из которой следует читать значения настроек.
		/// Является необязательным параметром (default(<see cref="Assembly"/>), в этом случае для чтения конфигурации используется сборка
		/// приложения, для которого идет выполнение (EntryAssembly&gt;&gt;The assembly that is the process executable in the default application domain,
		/// &gt;&gt;or the first executable that was executed by AppDomain.ExecuteAssembly.).
		/// </param>
		public static void InitFromAppConfiguration(Assembly assembly = null)
		{
			var configManager = new ConfigurationManagerHelper(assembly);

			// A missing key yields the default of 100. A key set to zero or less throws from the
			// setter, and the previous limit is kept.
			HttpMaxContentLength = configManager.GetInt32Setting("FullTextSearchHttpMaxContentLength", HttpMaxContentLengthDefault);
		}

		#endregion
	}
}
