/*
 * Adds an integer hierarchy link column to every table of hierarchy-type parameter groups. It
 * fills the column so that all rows sharing one s_Guid get the same sequential number. Run skips,
 * with a warning, groups whose table does not exist. It also skips tables that already have the
 * column, so values already in place are never renumbered. The fill is one set-based statement,
 * chosen per database server from a template that takes the physical table name.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Actions.Log;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class CreateHierarchyIdFieldAction : SetupAction
    {
        /// <summary>
        /// Numbers the distinct s_Guid values in ascending order with ROW_NUMBER and joins them
        /// back, so rows with guids g2, g1, g2 receive 2, 1, 2.
        /// </summary>
        private const string _queryInitFieldHierarchyIdMsSqlTemplate = "\r\nUPDATE\r\n    updated\r\nSET\r\n    s_HierarchyLinkID = linkID\r\nFROM\r\n    {0} updated\r\n    INNER JOIN\r\n        (\r\n            SELECT distGuids.dist_s_Guid\r\n                    ,ROW_NUMBER() OVER (ORDER BY distGuids.dist_s_Guid ASC) AS linkID\r\n            FROM (SELECT DISTINCT (nh.s_Guid) AS dist_s_Guid FROM {0} nh) AS distGuids\r\n        )\r\n    updateSource ON updateSource.dist_s_Guid = updated.s_Guid";
        /// <summary>
        /// PostgreSQL form: UPDATE ... FROM with the match written in WHERE, since its UPDATE has
        /// no JOIN clause; identifiers are quoted to keep their mixed case.
        /// </summary>
        private const string _queryInitFieldHierarchyIdPostgreSqlTemplate = "\r\nUPDATE\r\n    {0}\r\nSET\r\n    \"s_HierarchyLinkID\" = \"linkID\"\r\nFROM\r\n        (\r\n            SELECT \"distGuids\".\"dist_s_Guid\"\r\n                    ,ROW_NUMBER() OVER (ORDER BY \"distGuids\".\"dist_s_Guid\" ASC) AS \"linkID\"\r\n            FROM (\r\n              SELECT DISTINCT (nh.\"s_Guid\") AS \"dist_s_Guid\" FROM {0} nh\r\n\r\n              ) AS \"distGuids\"\r\n        )\r\n    \"updateSource\"\r\nWHERE\r\n \"updateSource\".\"dist_s_Guid\" = {0}.\"s_Guid\"";
        /// <summary>
        /// Oracle form: a MERGE matched on the guid, using upper-case column names and quoted
        /// aliases, to do the same numbering.
        /// </summary>
        private const string _queryInitFieldHierarchyIdOracleTemplate = "\r\nMERGE INTO\r\n    {0} uh_Dst\r\nUSING\r\n  (\r\n    SELECT distGuids.\"dist_s_Guid\"\r\n         , ROW_NUMBER() OVER (ORDER BY distGuids.\"dist_s_Guid\" ASC) AS \"linkID\"\r\n    FROM (SELECT DISTINCT (nh.S_GUID) AS \"dist_s_Guid\" FROM {0} nh) distGuids\r\n  ) src\r\nON      (uh_Dst.S_GUID = src.\"dist_s_Guid\")\r\nWHEN MATCHED THEN UPDATE\r\n    SET uh_Dst.S_HIERARCHYLINKID = src.\"linkID\"";

        protected override void Run(DatabaseSession session)
        {
            var groups = new ParameterGroupsGateway(Database, DefaultSession).GetParameterGroups(ParameterGroupType.HierarchyTable);
            foreach (ParameterGroup group in groups)
            {
                if (!TableExistCache.Instance.CheckTableExists(Database, group.TableName))
                {
                    DatabaseAction.ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(group, nameof(CreateHierarchyIdFieldAction)));
                    continue;
                }

                // False means the column was already there, so its existing values are left alone
                // and the fill is skipped.
                if (!CreateFieldHierarchyLinkID(group))
                {
                    continue;
                }
                InitFieldHierarchyId(group);
            }
        }

        private bool CreateFieldHierarchyLinkID(ParameterGroup group)
        {
            var isExistsColumnLinkId = TableColumnsExistCache.Instance.CheckColumnExists<SystemFields>(Database, group.TableName, SystemFields.HierarchyLinkID, true);
            if (isExistsColumnLinkId)
            {
                return false;
            }

            // The new column defaults to 0, so every row has a value until the fill below assigns
            // the link numbers.
            var alterQuery = new AlterFieldQueryBuilder(group.TableName, SystemFields.HierarchyLinkID, ParameterTypeId.Int, Database)
            {
                DefaultValue = "0"
            };
            alterQuery.ExecuteNonQuery();
            return true;
        }

        private void InitFieldHierarchyId(ParameterGroup group)
        {
            //Структура для быстрой индексации таблиц в иерархии.
            //Т.к. не все субд умеют обновлять поле по номеру записи в запросе, то используем уникальные guid’ы. 

            var hierarchicalTableName = Database.Naming.GetTableName(group.TableName);

            string queryTemplate;
            switch (DatabaseServer)
            {
                case DatabaseServerType.SqlServer:
                    queryTemplate = _queryInitFieldHierarchyIdMsSqlTemplate;
                    break;

                case DatabaseServerType.PostgreSql:
                    queryTemplate = _queryInitFieldHierarchyIdPostgreSqlTemplate;
                    break;

                case DatabaseServerType.Oracle:
                    queryTemplate = _queryInitFieldHierarchyIdOracleTemplate;
                    break;

                // Any other server type throws after the column has already been added, leaving it
                // at its default of 0.
                default:
                    throw new System.NotSupportedException(DatabaseServer.ToString());
            }
            // The template is sent as raw SQL, so it needs the physical table name from the naming
            // service.
            var queryText = string.Format(queryTemplate, hierarchicalTableName);

            Database.ExecuteNonQuery(queryText);
        }

        #region Конфигурация

        /// <summary>Возможность увидеть это действие пользователем</summary>
        public override bool Visible
        {
            get { return true; }
        }

        /// <summary>Текст операции, для отображения во вложенных действиях</summary>
        public override string ActionComment
        {
            // Shows the same text as Name, which starts as the localized action title and can be
            // reassigned.
            get { return Name; }
        }

        public override string Name { get; set; } = Texts.CreateHierarchyIdFieldAction;

        #endregion
    }
}
