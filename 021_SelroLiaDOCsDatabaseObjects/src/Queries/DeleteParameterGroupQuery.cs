/*
 * Drops the table that stores a parameter group and clears every cached fact about that table. The
 * constructor resolves the table name. For Table and TableOneToMany groups it also builds a
 * foreign-key name tied to the master group. SQL Server and PostgreSQL take their statement text
 * from DropTableQueryBuilder. Oracle builds no text: ExecuteOracle drops a BU_ trigger derived
 * from the foreign-key name, if there is one, and then runs the drop-table builder itself. Column
 * and existence cache entries are removed after execution on every server, and also before it on
 * SQL Server; Oracle also clears its table-name cache.
 */
using System;
using System.Data;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.DatabaseObjects.Queries;

/// <summary>
/// Запрос, удаляющий указанную группу
/// </summary>
public class DeleteParameterGroupQuery : Query
{
    #region Private fields

    private readonly string _tableName;
    /// <summary>
    /// Stays null for group types other than Table and TableOneToMany, and ExecuteOracle skips the
    /// trigger drop when it is null.
    /// </summary>
    private readonly string _masterGroupForeignKey;

    #endregion

    /// <summary>
    /// Инициализирует экземпляр класса с указанными параметрами
    /// </summary>
    /// <param name="group">группа для удаления</param>
    /// <param name="databaseGateway">экземпляр <see cref="DatabaseGateway" />, через который будет выполняться запрос</param>
    public DeleteParameterGroupQuery(ParameterGroup group, DatabaseGateway databaseGateway) : base(databaseGateway)
    {
        _tableName = Table(group);
        if (group.GroupType == ParameterGroupType.Table || group.GroupType == ParameterGroupType.TableOneToMany)
        {
            _masterGroupForeignKey = DbSystemObjectsNameFactory.ForeignKey(
                databaseGateway.Schema,
                databaseGateway.DatabaseServer,
                databaseGateway.ServerVersion,
                group,
                group.MasterGroupId,
                "FK_");
        }
    }

    /// <summary>
    /// Возвращает выполняемый тект запроса
    /// </summary>
    /// <param name="builder"><see cref="StringBuilder"/> для записи результата</param>
    public override void GetSqlText(StringBuilder builder)
    {
        new DropTableQueryBuilder(_tableName, Database, false, true).GetSqlText(builder);
    }

    /// <summary>
    /// Возвращает выполняемый тект запроса
    /// </summary>
    /// <param name="builder"><see cref="StringBuilder"/> для записи результата</param>
    public override void GetPostgreSqlText(StringBuilder builder)
    {
        new DropTableQueryBuilder(_tableName, Database, false, true).GetPostgreSqlText(builder);
    }

    internal override void ChecksBeforeExecution()
    {
        base.ChecksBeforeExecution();

        // SQL Server clears these two caches both before and after execution; the other servers
        // clear them only in AfterExecution.
        if (Database.DatabaseServer == DatabaseServerType.SqlServer)
        {
            TableColumnsExistCache.Instance.RemoveTable(Database, _tableName);
            TableExistCache.Instance.RemoveTable(Database, _tableName);
        }
    }

    internal override void AfterExecution(object executeResult)
    {
        TableColumnsExistCache.Instance.RemoveTable(Database, _tableName);
        TableExistCache.Instance.RemoveTable(Database, _tableName);

        // Only Oracle keeps a separate table-name cache, keyed by the table name with the schema
        // part stripped.
        if (DatabaseServer != DatabaseServerType.Oracle)
        {
            return;
        }

        OracleTableNamesCache.RemoveTableNameFromCache(
            SelroLia.DOCs.Database.OracleExtensions.GetTableNameOnly(Database.Schema, _tableName));
    }

    public override void GetOracleText(StringBuilder builder)
    {
        // Oracle statements are issued directly by ExecuteOracle rather than assembled as text
        // here.
        throw new NotSupportedException();
    }

    public override object ExecuteOracle(ExecuteType type)
    {
        if (_masterGroupForeignKey is not null)
        {
            // The quotes around the foreign-key name are trimmed before the trigger name is
            // derived from it; despite its name, tableName holds that trigger name.
            var tableName = DbSystemObjectsNameFactory.GenerateBuTriggerName(Database.Schema, DatabaseServerType.Oracle, Database.ServerVersion, _masterGroupForeignKey.Trim('"'), "BU_");
            // The trigger drop runs immediately, before the table drop, with
            // IsolationLevel.Unspecified.
            new DropTriggerQueryBuilder(Database, tableName, TriggerType.DML).ExecuteNonQuery(false, IsolationLevel.Unspecified);
        }

        return new DropTableQueryBuilder(_tableName, Database, false, true).ExecuteOracle(type);
    }
}
