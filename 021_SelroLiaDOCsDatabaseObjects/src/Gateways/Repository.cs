/*
 * Loads text embedded as manifest resources in the assembly containing Repository, with names
 * prefixed by the namespace string. GetQuery and GetFile build resource names through
 * BuildResourceString, while GetData builds its own ".txt" name and tries a culture-specific
 * resource before the plain one. Missing resources make GetData and GetFile return null.
 */
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Репозиторий.
	/// </summary>
	public static class Repository
	{
		private static string nameSpace = "SelroLia.DOCs.DatabaseObjects.";

		private static object _syncRoot = new object();

		/// <summary>
		/// Запрос на получение данных.
		/// </summary>
		public static string ExistsQuery = "Resources.ExistsQuery.";

		/// <summary>
		/// Получает запрос с указанным именем.
		/// </summary>
		/// <param name="name">Имя запроса.</param>
		/// <param name="formatArgs">Список параметров для форматирования.</param>
		/// <returns>Текст запроса.</returns>
		public static string GetQuery(string name, params object[] formatArgs)
		{
			// When the resource is missing the stream is null and the StreamReader constructor
			// throws.
			using (Stream streem = LoadResourceStream(name, "sql"))
			{
				using (StreamReader reader = new StreamReader(streem))
				{
					string sql = reader.ReadToEnd();

					// With arguments the text goes through string.Format, so literal braces in the
					// SQL must be doubled; without arguments it is returned unchanged.
					if (formatArgs != null && formatArgs.Length > 0)
						return string.Format(sql, formatArgs);

					return sql;
				}
			}
		}

		/// <summary>
		/// Получает данные, хранимые в ресурсе.
		/// </summary>
		/// <param name="name">Имя ресурса.</param>
		/// <returns>TSV данные.</returns>
		public static string GetData(string name)
		{
			Stream stream = null;

			// Only the exact culture name "ru" skips the culture lookup; "ru-RU", for example,
			// still tries a cultured resource first.
			if (CultureInfo.CurrentUICulture.Name != "ru")
			{
				string culturePostfix = CultureInfo.CurrentUICulture.Name;

				// The culture name goes before the last dot: "Data.Types" with culture "en-US"
				// becomes "Data.en-US.Types". A name with no dot makes Insert throw.
				string culturedName = name.Insert(name.LastIndexOf('.'), '.' + culturePostfix);
				string culturedResourceString = string.Format("{0}{1}.txt", nameSpace, culturedName);

				stream = typeof(Repository).Assembly.GetManifestResourceStream(culturedResourceString);
			}
			// Falls back to the plain name when no cultured resource exists or the culture is
			// "ru".
			if (stream == null)
			{
				string resourceString = string.Format("{0}{1}.txt", nameSpace, name);

				stream = typeof(Repository).Assembly.GetManifestResourceStream(resourceString);
			}

			string result = null;

			if (stream != null)
			{
				using (stream)
				{
					using (StreamReader reader = new StreamReader(stream))
					{
						result = reader.ReadToEnd();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Получает файл.
		/// </summary>
		/// <param name="name">Имя ресурса.</param>
		/// <returns>Содержимое файла.</returns>
		public static string GetFile(string name)
		{
            // An empty extension means the name is used exactly as given after the prefix.
            Stream stream = LoadResourceStream(name, string.Empty);

			string result = null;
			if (stream != null)
			{
				result = new StreamReader(stream).ReadToEnd();
			}
			return result;
		}

		/// <summary>
		/// Returns null when no resource has the built name.
		/// </summary>
		private static Stream LoadResourceStream(string name, string extension)
		{
			Stream stream = Assembly.GetAssembly(typeof(Repository)).GetManifestResourceStream(BuildResourceString(name, extension));
			if (stream == null)
			{
				stream = Assembly.GetAssembly(typeof(Repository)).GetManifestResourceStream(BuildResourceString(name, extension));
			}
			return stream;
		}

        private static string BuildResourceString(string name, string extension)
        {
            // An empty extension adds no dot, so "Scripts.Init" with "sql" becomes
            // "SelroLia.DOCs.DatabaseObjects.Scripts.Init.sql".
            string resourceName = name + (string.IsNullOrEmpty(extension) ? string.Empty : ".") + extension;
            return nameSpace + resourceName;
        }
	}
}
