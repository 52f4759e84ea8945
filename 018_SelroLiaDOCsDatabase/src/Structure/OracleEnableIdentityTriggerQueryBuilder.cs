using System;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Extensions;

namespace SelroLia.DOCs.Database.Structure
{
    /// <summary>Строит запрос на включение/отключение системного тригера.</summary>
    internal class OracleEnableIdentityTriggerQueryBuilder
    {
        /// <summary>Формирует строку запроса на включение/отключение системного тригера.</summary>
        /// <param name="database">База данных, для которой будет сформирован запрос.</param>
        /// <param name="tableName">Имя таблицы, для которой строится запрос.</param>
        /// <param name="enableTrigger">Признак необходимости (не)включить тригер.
        ///     <para><see langword="true"/> - включить тригер.</para>
        ///     <para><see langword="false"/> - отключить тригер.</para></param>
        /// <returns>Строкове представление запроса на включение/отключение системного тригера.</returns>
        /// <exception cref="ArgumentNullException">Если параметр <paramref name="database"/> содержит
        /// значение <see langword="null"/> или <paramref name="tableName"/> содержит значение
        /// <see langword="null"/> или <see cref="string.Empty"/>.</exception>
        /// <exception cref="NotSupportedException">База данных для которой выполняется
        /// запрос - не Oracle.</exception>
        [DatabasePlatform(DatabaseEngine.Oracle)]
        public static string Build(DatabaseGateway database, string tableName, bool enableTrigger)
        {
            if (database == null)
                throw new ArgumentNullException("database");
            if (database.DatabaseServer != DatabaseServerType.Oracle)
                throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
            if (!database.Features.IsSupported_Sequences)
                throw new NotSupportedException("IsSupported_Sequences");
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentNullException("tableName");

            var builder = new StringBuilder();

            // The name is derived from the table name alone with the BI_ prefix.
            // OracleIdentityTriggerQueryBuilder derives its trigger name from the table and field
            // names joined by "_", so the two names come out differently for the same table.
            string systemTriggerObjectName = DbSystemObjectsNameFactory.GenerateBiTriggerName(
                database.Schema,
                database.DatabaseServer,
                database.ServerVersion,
                tableName,
                "BI_");
            
            // Despite its variable name, this holds the qualified trigger name.
            string sequenceName = database.Naming.GetTableName(systemTriggerObjectName);

            builder.Append("ALTER TRIGGER " + sequenceName + " ");
            builder.AppendLine(enableTrigger ? "ENABLE" : "DISABLE");

            return builder.ToString();
        }
    }
}
