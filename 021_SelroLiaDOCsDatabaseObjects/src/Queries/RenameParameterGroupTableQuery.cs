/*
 * Renames the physical table of a parameter group and stores the new name in the ParameterGroups
 * row. For SQL Server and PostgreSQL the whole job is an embedded per-server RenameParameterGroup
 * script, validated with the group id and the new and old table names. Oracle is handled step by
 * step in ExecuteOracle: the table is renamed, then its sequences, the link-table update trigger
 * is rebuilt and dependent triggers on other tables are dropped. Next, the cache entries for both
 * names are cleared and ParameterGroups is updated. Because that path runs several statements,
 * GetOracleText yields only a notice instead of SQL.
 */
using System.Collections.Generic;
using System.Text;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Server.Common.Validators;
using System.IO;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Queries
{
    public class RenameParameterGroupTableQuery : Query
    {
        readonly string _existentTableNameOnly;
        readonly string _newTableNameOnly;
        readonly ParameterGroupsGateway _groupsGateway;
        
        /// <summary>
        /// The shared existence cache is consulted before renaming and purged of both names
        /// afterwards, so later checks see the new state.
        /// </summary>
        private static readonly TableExistCache _tablesCache = TableExistCache.Instance;

        public RenameParameterGroupTableQuery(ParameterGroup group, string existingTableName, ParameterGroupsGateway groupsGateway) 
            : base(groupsGateway.Database)
        {
            Group = group;
            ExistentTableName = existingTableName;
            _groupsGateway = groupsGateway;

            // The name-only forms of the old and new names are what the ALTER TABLE statement, the
            // trigger name and the dependency lookup use.
            var naming = Database.Naming;
            _existentTableNameOnly = naming.GetTableNameOnly(existingTableName);
            _newTableNameOnly = naming.GetTableNameOnly(group.TableName);
        }

        public string ExistentTableName { get; set; }

        public ParameterGroup Group { get; set; }

        public override object ExecuteOracle(ExecuteType type)
        {
            // If the new table already exists, nothing is renamed and the ParameterGroups row is
            // left untouched; 0 is returned.
            if (_tablesCache.CheckTableExists(Database, Group.TableName))
                return 0;

            // The rename runs only when the old table exists, but ParameterGroups is updated
            // either way, so a group with no physical table still gets the new name recorded.
            if (_tablesCache.CheckTableExists(Database, ExistentTableName))
                RenameOracleDatabaseObjects();

            var updateTableQuery = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database);
            updateTableQuery.SetFieldValue(Fields.ParameterGroups.TableName, updateTableQuery.Escape(Group.TableName));
            // The new table name is escaped and written to the one ParameterGroups row whose PK is
            // the group's id.
            updateTableQuery.Where.AddTerm(Fields.ParameterGroups.PK, OperationType.Equal.GetOperation(), Group.Key.Id);

            return updateTableQuery.ExecuteNonQuery();
        }

        public override void GetOracleText(StringBuilder builder)
        {
            builder.AppendLine("Внимание. Выполняется несколько запросов. Получение запроса невозможно.");
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            CreateRenameQuery(_scriptName, builder);
        }

        public override void GetSqlText(StringBuilder builder)
        {
            CreateRenameQuery(_scriptName, builder);
        }

        private void CreateRenameQuery(string queryResourceName, StringBuilder builder)
        {
            // Arguments are passed in the order group id, new table name, old table name, for the
            // server type of the gateway.
            var script = SqlValidatorsManager.Instance.GetValidatedSql(
                Database.DatabaseServer,
                GetSqlScript(queryResourceName),
                SqlValidatorMode.Syntax,
                Group.Key.Id,
                Group.TableName,
                ExistentTableName);
            builder.Append(script);
        }

        #region Oracle queries

        private void RenameOracleDatabaseObjects()
        {
            // The trigger list is queried by the old table name, so it is collected before the
            // ALTER TABLE; the triggers themselves are dropped only after the sequence and link
            // trigger steps.
            var invalidTriggers = GetInvalidTriggers();

            var sqlRenameTable = $"ALTER TABLE {_existentTableNameOnly} RENAME TO {_newTableNameOnly}";
            Database.ExecuteNonQuery(sqlRenameTable);

            RenameOracleSequence();
            RenameOracleLinkTableTrigger();
            DropTriggers(invalidTriggers);

            _tablesCache.RemoveTable(Database, ExistentTableName);
            _tablesCache.RemoveTable(Database, Group.TableName);
        }

        private void RenameOracleLinkTableTrigger()
        {
            // Only Link groups have the update trigger tied to their master group; other group
            // types skip this step.
            if (!Group.GroupType.OneOf(ParameterGroupType.Link))
                return;
            
            var gateway = _groupsGateway.Database;
            
            var linkedGroup = _groupsGateway.GetParameterGroup(Group.MasterGroupId, true);
            var createFkQuery = ParameterGroupIndexesBuilder.BuildLinkForeingKeyQuery(_groupsGateway.Database, linkedGroup, Group);
            var renameTriggerSql = new StringBuilder();

            // The trigger name is generated from the old name-only table name and the master group
            // id, and its parentheses are removed before the trigger DDL is built with it.
            var buTriggerName = DbSystemObjectsNameFactory.GenerateBuTriggerName(
                gateway.Schema,
                gateway.DatabaseServer,
                gateway.ServerVersion,
                Group, 
                _existentTableNameOnly,
                Group.MasterGroupId);
            createFkQuery.BuildOracleUpdateTrigger(renameTriggerSql, buTriggerName.RemoveParentheses());
            Database.ExecuteNonQuery(renameTriggerSql.ToString());
        }

        private void RenameOracleSequence()
        {
            SequencesManager.RenameOracleSequences(Database, Database.Naming.GetTableName(_newTableNameOnly), ExistentTableName);
        }

        /// <summary>
        /// Returns the distinct names of enabled triggers in the gateway's schema that depend on
        /// the old table but belong to a different table; the list is read inside a database
        /// session.
        /// </summary>
        private IEnumerable<string> GetInvalidTriggers()
        {
            var selectQuery = SelectQueryBuilder.Create("ALL_DEPENDENCIES", Database);
            var dependenciesToTriggers = selectQuery.AddJoin("ALL_TRIGGERS", JoinType.Inner);
            dependenciesToTriggers.On.AddTermEquals("ALL_TRIGGERS", "TRIGGER_NAME", "ALL_DEPENDENCIES", "NAME");
            dependenciesToTriggers.On.AddTermEquals("ALL_TRIGGERS", "OWNER", Database.Schema, true);
            dependenciesToTriggers.On.AddTermEquals("ALL_TRIGGERS", "STATUS", "ENABLED", true);
            dependenciesToTriggers.On.AddTermEquals("ALL_DEPENDENCIES", "REFERENCED_NAME", _existentTableNameOnly, true);
            dependenciesToTriggers.On.AddTerm("ALL_TRIGGERS", "TABLE_NAME", OperationType.NotEqual.GetOperation(), "ALL_DEPENDENCIES", "REFERENCED_NAME");
            selectQuery.AddField("ALL_TRIGGERS", "TRIGGER_NAME");
            selectQuery.Distinct = true;

            using (Database.CreateSession())
            {
                return selectQuery.ExecuteList<string>();
            }
        }

        private void DropTriggers(IEnumerable<string> triggers) => 
            triggers.ForEach(x => 
                new DropTriggerQueryBuilder(Database, x, TriggerType.DML).ExecuteNonQuery());

        #endregion
        private string GetSqlScript(string scriptName)
        {
            var assembly = typeof(RenameParameterGroupTableQuery).Assembly;
            string resourceName =
                $"{assembly.GetName().Name}.Queries.DatabaseObjects.{Database.DatabaseServer.EnumToString()}.{scriptName}.sql";

            // A missing resource leaves the stream null, and the StreamReader constructor then
            // throws ArgumentNullException.
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private const string _scriptName = "RenameParameterGroup";
    }
}
