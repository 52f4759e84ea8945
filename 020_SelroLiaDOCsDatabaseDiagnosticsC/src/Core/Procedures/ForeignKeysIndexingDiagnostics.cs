/*
 * Finds foreign keys of the database's system tables that have no supporting index and reports
 * each one as an error. Create picks the SQL Server, Oracle or PostgreSQL subclass. Run gets its
 * rows from GetNonIndexedForeignKeysInfo, which returns data handed in earlier through
 * SetNonIndexedForeignKeysData or otherwise runs a platform-specific query loaded from resources.
 * Each row clears context.NoErrors and writes an error plus a detail line built from its
 * table_name and foreign_key_name columns.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

    /// <summary>
    /// Диагностика отсутствия индексов для FK системных таблиц БД
    /// </summary>
    abstract class ForeignKeysIndexingDiagnostics : DatabaseDiagnostics
    {
        /// <summary>
        /// Rows preset by SetNonIndexedForeignKeysData; while this is null,
        /// GetNonIndexedForeignKeysInfo queries the database.
        /// </summary>
        private IEnumerable<IQueryResultRecord> _nonIndexedForeignKeys;

        protected internal ForeignKeysIndexingDiagnostics() : base(DatabaseDiagnosticsTypes.ForeignKeysIndexingDiagnostics) { }

        /// <summary>
        /// Создание класса диагностики отсутствия индексов для FK системных таблиц БД нужной реализации
        /// </summary>
        /// <param name="serverType">Тип сервера БД</param>
        /// <returns>Класс диагностики отсутствия индексов для FK системных таблиц БД<</returns>
        internal static ForeignKeysIndexingDiagnostics Create(DatabaseServerType serverType)
        {
            switch (serverType)
            {
                case DatabaseServerType.SqlServer:
                    return SqlServerForeignKeysIndexingDiagnostics.Create();
                case DatabaseServerType.Oracle:
                    return OracleForeignKeysIndexingDiagnostics.Create();
                case DatabaseServerType.PostgreSql:
                    return PostgreSqlForeignKeysIndexingDiagnostics.Create();
                default:
                    // Any other server type throws, with the method, parameter and value in the
                    // message.
                    throw new PlatformNotSupportedException($"method: \"{nameof(Create)}\"; variable: \"{nameof(serverType)}\"; value: \"{serverType}\"");
            }
        }

        /// <summary>
        /// Выполнение диагностики отсутствия индексов для FK системных таблиц БД
        /// </summary>
        internal override void Run(DatabaseDiagnosticsContext context)
        {
            // An empty result writes nothing and leaves NoErrors as it was; each row writes its
            // own error header, so three keys give three error lines.
            GetNonIndexedForeignKeysInfo(context).ForEach(x =>
            {
                context.NoErrors = false;

                DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorForeignKeysIndexingDiagnostics);
                DatabaseDiagnosticsInformingHelper.WriteInfo(context, Resources.ErrorForeignKeysIndexingDiagnosticsDetails, x["table_name"], x[ForeignKeyNameString], Environment.NewLine);
            });
        }

        protected IEnumerable<IQueryResultRecord> GetNonIndexedForeignKeysInfo(DatabaseDiagnosticsContext context)
        {
            // The query result is not stored in the field, so without preset data every call runs
            // the query again.
            if (_nonIndexedForeignKeys != null)
                return _nonIndexedForeignKeys;

            // context.DatabaseInfo must be a DatabaseEntityNameCreator, or the cast throws
            // InvalidCastException.
            var database = ((DatabaseEntityNameCreator)context.DatabaseInfo).Database;
            var databaseServer = database.DatabaseServer.EnumToString();
            // The resource name is the server type's string form followed by
            // NonIndexedForeignKeysInfo, so each platform has its own query text; the schema name,
            // with its parentheses removed, is the argument.
            var query = DatabaseDiagnosticsHelper.GetResourceAsString(((DatabaseEntityNameCreator)context.DatabaseInfo).Database, $"{databaseServer}NonIndexedForeignKeysInfo",
                database.Schema.RemoveParentheses());

            return DatabaseDiagnosticsHelper.GetSelectQueryResultData(new RawQuery(database, query, true), true);
        }

        internal void SetNonIndexedForeignKeysData(IEnumerable<IQueryResultRecord> nonIndexedForeignKeys)
            => _nonIndexedForeignKeys = nonIndexedForeignKeys;

        /// <summary>
        /// Column read from each result row in Run, so the query must return a column of this name.
        /// </summary>
        internal const string ForeignKeyNameString = "foreign_key_name";
    }
}
