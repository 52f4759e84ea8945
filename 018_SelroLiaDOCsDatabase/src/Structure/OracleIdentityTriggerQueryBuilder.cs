using System;
using JetBrains.Annotations;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Resources;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.Database.Structure
{
    /// <summary>Строит запрос на создание тригера, заполняющего идентификатор из последовательности.</summary>
    internal class OracleIdentityTriggerQueryBuilder
    {
        /// <summary>Формирует строку запроса на создание тригера, заполняющего идентификатор из последовательности.</summary>
        /// <param name="database">База данных, для которой будет сформирован запрос.</param>
        /// <param name="tableName">Имя таблицы, для которой строится запрос.</param>
        /// <param name="identityFieldName">Имя первичного ключа.</param>
        /// <param name="sequenceName">Имя последовательности.</param>
        /// <returns>Строковое представление запроса на создание тригера.</returns>
        /// <exception cref="ArgumentNullException">Если параметр <paramref name="database"/> содержит
        /// значение <see langword="null"/> или <paramref name="tableName"/> содержит значение
        /// <see langword="null"/> или <see cref="string.Empty"/> или <paramref name="identityFieldName"/> содержит
        /// значение <see langword="null"/> или <see cref="string.Empty"/>.</exception>
        /// <exception cref="NotSupportedException">База данных для которой выполняется
        /// запрос - не Oracle.</exception>
        [DatabasePlatform(DatabaseEngine.Oracle)]
        public static string Build([NotNull] DatabaseGateway database, string tableName,
            [NotNull] string identityFieldName, [CanBeNull] string sequenceName)
        {
            if (database == null)
                throw new ArgumentNullException(nameof(database));
            if (database.DatabaseServer != DatabaseServerType.Oracle)
                throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
            if (!database.Features.IsSupported_Sequences)
                throw new NotSupportedException(nameof(database.Features.IsSupported_Sequences));
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentNullException(nameof(tableName));
            if (string.IsNullOrEmpty(identityFieldName))
                throw new ArgumentNullException(nameof(identityFieldName));

            var naming = database.Naming;
            // The table name is stripped to its bare form and then qualified again, so any schema
            // it came with is replaced by the database's naming rules.
            string triggerTableName = naming.GetTableNameOnly(tableName);
            string fullTriggerTableName = naming.GetTableName(triggerTableName);

            var fieldName = naming.GetTableNameOnly(identityFieldName);
            string triggerName = CreateBeforeInsertTriggerName(database, tableName, identityFieldName);

            // A null or empty sequence name is replaced by a name generated from the table with
            // the SQ_ prefix.
            if (string.IsNullOrEmpty(sequenceName))
                sequenceName = naming.GetSequenceName(tableName, sequenceName, "SQ_");
            sequenceName = naming.GetTableName(sequenceName);

            // The statement text comes from the stored "CreateSequenceTrigger" query, filled in
            // order with the trigger, table, field and sequence names.
            return QueriesRepository.GetQuery(database, "CreateSequenceTrigger",
                SqlValidatorMode.None, null,
                triggerName, fullTriggerTableName, fieldName, sequenceName);
        }
        
        public static string CreateBeforeInsertTriggerName(DatabaseGateway database, string tableName, string fieldName)
        {
            var naming = database.Naming;
            var triggerTableName = naming.GetTableNameOnly(tableName);
            var triggerFieldName = naming.GetTableNameOnly(fieldName);

            // The trigger name combines the table and field names, for example table T and field
            // ID give T_ID before the BI_ prefix is applied.
            var tableInfoName = triggerTableName + "_" + triggerFieldName;
            var systemTriggerObjectName = DbSystemObjectsNameFactory.GenerateBiTriggerName(
                database.Schema,
                database.DatabaseServer,
                database.ServerVersion,
                tableInfoName,
                "BI_");

            return naming.GetTableNameOnly(systemTriggerObjectName);
        }
    }
}
