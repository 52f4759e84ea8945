using System.Globalization;
using System.IO;
using System.Reflection;

using SelroLia.DOCs.DbObfuscatorCore.Properties;

namespace SelroLia.DOCs.DbObfuscatorCore
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DbObfuscatorCore.Properties.Resources;

    internal static class Repository
    {
        public static readonly string NameSpace = typeof(Repository).Namespace;
        public static string ResourcesFolderName = $@"Resources.";

        /// <summary>
        /// Возвращает SQL файл из ресурсов с переданным именем.
        /// </summary>
        /// <param name="name">Наименование файла без расширения.</param>
        /// <param name="formatArgs">Список строковых параметров для подстановки в id файл.</param>
        public static string GetQuery(string name, params object[] formatArgs)
        {
            using (var resourceStream = LoadResourceStream(name, Resources.SqlExtension))
            {
                using (var reader = new StreamReader(resourceStream))
                {
                    string query = reader.ReadToEnd();
                    // Formatting is skipped without arguments, so scripts read that way may keep
                    // single braces.
                    if (formatArgs != null && formatArgs.Length > 0)
                    {
                        query = string.Format(query, formatArgs);
                    }
                    return query;
                }
            }
        }
        /// <summary>
        /// Возвращает XML-файл из ресурсов с переданным именем.
        /// </summary>
        /// <param name="name">Наименование файла без расширения.</param>
        public static string GetData(string name)
        {
            Stream resourceStream = null;
            // For any UI culture other than "ru", a localized resource is looked up first by
            // inserting the culture name before the last dot of name, e.g. "Data.Refs" with
            // "en-US" becomes "Data.en-US.Refs".
            if (CultureInfo.CurrentUICulture.Name != "ru")
            {
                // name must contain a dot here; LastIndexOf returns -1 otherwise and Insert
                // throws.
                var nmSp = name.Insert(name.LastIndexOf('.'), $".{CultureInfo.CurrentUICulture.Name}");
                var translatedResource = string.Join(".", NameSpace, nmSp, Resources.TxtExtension);
                resourceStream = typeof(Repository).Assembly.GetManifestResourceStream(translatedResource);
            }
            // Falls back to the default resource when no localized one exists.
            if (resourceStream == null)
            {
                var defaultResource = string.Join(".", NameSpace, name, Resources.TxtExtension);
                resourceStream = typeof(Repository).Assembly.GetManifestResourceStream(defaultResource);
            }

            string data = null;
            if (resourceStream != null)
            {
                using (resourceStream)
                {
                    using (var reader = new StreamReader(resourceStream))
                    {
                        data = reader.ReadToEnd();
                    }
                }
            }
            // Null when neither resource is found; callers must check.
            return data;
        }

        /// <summary>
        /// Считывает файл из потока ресурсов.
        /// </summary>
        /// <param name="name">Имя файла с расширением</param>
        public static string GetFile(string name)
        {
            // GetFile returns null for a missing resource, while GetQuery fails when the null
            // stream reaches StreamReader.
            var resourceStream = LoadResourceStream(name, string.Empty);
            string result = null;
            if (resourceStream != null)
            {
                using (var reader = new StreamReader(resourceStream))
                {
                    result = reader.ReadToEnd();
                }
            }
            return result;
        }

        /// <summary>
        /// Загружает поток ресурса.
        /// </summary>
        /// <param name="name">Имя ресурса.</param>
        /// <param name="extension">Расшрение ресурса.</param>
        private static Stream LoadResourceStream(string name, string extension)
        {
            var resourceStream = Assembly.GetAssembly(typeof(Repository))
                .GetManifestResourceStream(BuildResourceString(name, extension));
            // The second lookup repeats the first with the same name, so it yields the same
            // result.
            if (resourceStream == null)
            {
                resourceStream = Assembly.GetAssembly(typeof(Repository))
                    .GetManifestResourceStream(BuildResourceString(name, extension));
            }
            return resourceStream;
        }

        /// <summary>
        /// Собирает полный путь к ресурсу.
        /// </summary>
        /// <param name="name">Имя ресурса.</param>
        /// <param name="extension">Расширение ресурса.</param>
        private static string BuildResourceString(string name, string extension)
        {
            // An empty or null extension leaves the name without a trailing dot.
            string fullFileName = name + (string.IsNullOrEmpty(extension) ? string.Empty : ".") + extension;
            return string.Join(".", NameSpace, fullFileName);
        }
    }
}
