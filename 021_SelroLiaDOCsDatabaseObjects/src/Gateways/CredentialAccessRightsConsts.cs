using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Класс содержит внутренние (не доступные из вне) константы,
    /// необходимые для работы шлюза к БД, работающего с полномочиями доступа.
    /// </summary>
    internal static class CredentialAccessRightsConsts
    {
        /// <summary>
        /// Алиас представления <see cref="ViewAllCredentials"/>
        /// </summary>
        internal const string AliasAllCredentials = "ALL_CREDENTIALS";
        /// <summary>
        /// Алиас представления <see cref="ViewActiveCredentials"/>
        /// </summary>
        internal const string AliasActiveCredentials = "ACTIVE_CREDENTIALS";
        /// <summary>
        /// Алиас таблицы CredentialAccessStates
        /// </summary>
        internal const string AliasCredentialAccessState = "CAS";
        /// <summary>
        /// Алиас таблицы CredentialOwnerUsers
        /// </summary>
        internal const string AliasCredentialOwnerUsers = "COU";

        /// <summary>
        /// Имя таблицы полномочий доступа
        /// </summary>
        internal const string TableCredentials = "Credentials";

        /// <summary>
        /// Имя таблицы связей полномочий доступа с бизнес-процессами
        /// </summary>
        internal const string TableCredentialBusinessProcess = "CredentialBusinessProcess";

        /// <summary>
        /// Имя таблицы пользователей-владельцев полномочий доступа
        /// </summary>
        internal const string TableCredentialOwnerUsers = "CredentialOwnerUsers";

        /// <summary>
        /// Имя таблицы объектов полномочий доступа
        /// </summary>
        internal const string TableCredentialTargets = "CredentialTargets";

        /// <summary>
        /// Имя таблицы связей полномочий доступа с арендаторами
        /// </summary>
        internal const string TableCredentialTenants = "CredentialTenants";

        /// <summary>
        /// Имя таблицы пользователей арендаторов
        /// </summary>
        internal const string TableTenantUsers = "TenantUsers";

        /// <summary>
        /// Наименование столбца из таблицы <see cref="TableCredentialTargets"/>, содержащее GUID группы доступа
        /// </summary>
        internal const string TableCredentialTargetsAccessGroupGuid = "AccessGroupGuid";

        /// <summary>
        /// Наименование столбца из таблицы <see cref="TableCredentialTargets"/>, содержащее значение GUID владельца
        /// полномочий доступа
        /// </summary>
        internal const string TableCredentialTargetsCredentialOwner = "CredentialOwner";

        /// <summary>
        /// Наименование представления, содержащего различные связи полномочий доступа 
        /// </summary>
        internal const string ViewAllCredentials = "av_AllCredentials";

        /// <summary>
        /// Наименование представления, содержащего различные связи активных полномочий доступа 
        /// </summary>
        internal const string ViewActiveCredentials = "av_ActiveCredentials";

        /// <summary>
        /// Наименование представления групп полномочий доступа
        /// </summary>
        [AliasByPlatformAttribute(DatabaseEngine.MSSQL, "AV_ALLCRDACCESSGROUPS")]
        public const string ViewAllCredentialAccessGroups = "av_AllCredentialAccessGroups";

        /// <summary>
        /// Наименование представления групп активных полномочий доступа
        /// </summary>
        [AliasByPlatformAttribute(DatabaseEngine.MSSQL, "AV_ACTIVECRDACCESSGROUPS")]
        public const string ViewActiveCredentialAccessGroups = "av_ActiveCredentialAccessGroups";

        /// <summary>
        /// Возвращает словарь препроцессорных переменных для запросов с учетом платформенных алиасов.
        /// </summary>
        /// <param name="database">Шлюз базы данных, к которому выполняется подключение.</param>
        /// <returns>Возвращаемый словарь препроцессорных переменных для запросов с учетом платформенных алиасов.</returns>
        public static System.Collections.Generic.Dictionary<string, object> GetViewNamesPreprocessorMap (
            DatabaseGateway database )
        {
            // The server kind is read once from the gateway and used for both lookups, so both
            // view names always follow the same platform; a null gateway fails here before any map
            // is built.
            var databaseServer = database.DatabaseServer;

            // A fresh dictionary is built on every call, so callers may change their copy without
            // affecting others. The keys are the preprocessor variable names the query texts refer
            // to, so renaming a key breaks every query that uses it; the values are view names
            // that for MsSql come from the AliasByPlatform attributes on the constants, e.g.
            // AV_ALLCRDACCESSGROUPS instead of av_AllCredentialAccessGroups.
            return new System.Collections.Generic.Dictionary<string, object> ()
            {
                {
                    "ViewAllCredentialAccessGroupsName",
                    AliasByPlatformHelper.GetPlatformAlias ( ViewAllCredentialAccessGroups, databaseServer )
                },
                {
                    "ViewActiveCredentialAccessGroupsName",
                    AliasByPlatformHelper.GetPlatformAlias ( ViewActiveCredentialAccessGroups, databaseServer )
                },
            };
        }
    }
}
