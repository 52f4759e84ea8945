using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.Database.Resources
{
    /// <summary>
    /// Хранилище SQL запросов.
    /// </summary>
    public static class QueriesRepository
	{
        private const string _namespace = "SelroLia.DOCs.Database.";
        private const string _resourcesPart = "Resources.";


        /// <summary>
        /// Возвращает имя папки с ресурсами выбранной платформы.
        /// </summary>
        /// <param name="platform">Платформа сервера.</param>
        /// <returns>Имя папки с ресурсами.</returns>
        /// <exception cref="PlatformNotSupportedException">Платформа не поддерживается.</exception>
        public static string GetDatabaseResourcesFolderName(DatabaseServerType platform)
        {
            switch (platform)
            {
                case DatabaseServerType.SqlServer:
                    // An empty prefix means MsSql scripts sit directly under "Resources.", while
                    // other platforms add a subfolder segment.
                    return String.Empty; //Папка с файлами ресурсов для Microsoft SQL Server связана с проектом неявно.
                case DatabaseServerType.Oracle:
                    return "Oracle.";
                case DatabaseServerType.PostgreSql:
                    return "PostgreSql.";
                default:
                    throw new PlatformNotSupportedException(platform.EnumToString());
            }
        }


        /// <summary>
        /// Возвращает текст SQL запроса из ресурсов сборки для платформы подключения.
        /// </summary>
        public static string GetQuery(DatabaseGateway database, string name, SqlValidatorMode validatorMode, Dictionary<string, Object> preprocessorVariables, params object[] formatArgs)
        {
            if (database == null)
                throw new ArgumentNullException(nameof(database));
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            DatabaseServerType serverType = database.DatabaseServer;
            string path = GetDatabaseResourcesFolderName(serverType);
            string queryString;
            // The resource name is prefix, platform folder, then query name, so names must match
            // the embedded file paths with dots for separators.
            using (Stream stream = GetResourceStream(_resourcesPart + path + name, "sql"))
            {
                using (StreamReader query = new StreamReader(stream))
                    queryString = query.ReadToEnd();
            }
            // Validation runs on the raw text with the format arguments before preprocessing, so
            // preprocessor variables are applied to already validated SQL.
            string queryStringValidated = SqlValidatorsManager.Instance.GetValidatedSql(serverType, queryString, validatorMode, formatArgs);
            return database.Preprocessor.PreprocessSql(queryStringValidated, preprocessorVariables);
        }


        /// <summary>
        /// Returns null when no embedded resource has the built name, and the using block in
        /// GetQuery then fails on the null stream.
        /// </summary>
        private static Stream GetResourceStream(string name, string extension)
        {
            return Assembly.GetAssembly(typeof(QueriesRepository))
                 .GetManifestResourceStream(BuildResourceString(name, extension));

        }

        /// <summary>
        /// With name "Resources.Oracle.X" and extension "sql" this yields
        /// "SelroLia.DOCs.Database.Resources.Oracle.X.sql"; an empty extension adds no dot.
        /// </summary>
        private static string BuildResourceString(string name, string extension)
        {
            return _namespace + name + (String.IsNullOrEmpty(extension) ? string.Empty : ".") + extension;
        }
    }
}
