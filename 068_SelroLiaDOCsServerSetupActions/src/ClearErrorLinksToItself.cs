/*
 * Finds link parameter groups whose master and slave group columns are equal, meaning links from a
 * group to itself, and loads both those groups and their master groups in one gateway call. For
 * each such link group whose table and master table exist, it deletes link rows whose master or
 * slave object id is not among the ids in the master group's table. Groups are read into a
 * dictionary first, so master groups can be looked up by id while the loop walks the link groups.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Queries;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Actions.Log;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Удаляет неверные связи на себя.
    /// </summary>
    public class ClearErrorLinksToItself : SetupAction
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public ClearErrorLinksToItself()
        {

        }

        /// <inheritdoc />
        protected override void Run(DatabaseSession session)
        {
            // Selects the primary key and master group id of every link group where the
            // MasterGroupID column equals the SlaveGroupID column.
            SelectQueryBuilder query = SelectQueryBuilder
                .Create<SystemTables>(SystemTables.ParameterGroups, Database)
                .AddFields(ParameterGroups.PK, ParameterGroups.MasterGroupID)
                .WithTerm(ParameterGroups.Type, "=", (int)ParameterGroupType.Link)
                .WithTerm(Database.Naming.GetFieldName(ParameterGroups.MasterGroupID), "=",
                    Database.Naming.GetFieldName(ParameterGroups.SlaveGroupID));
            // Collects both the link group id and its master group id from each row, so one
            // gateway call returns both kinds of group.
            var groupIds = new List<int>();

            Dictionary<int, ParameterGroup> groups;
            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    groupIds.Add(reader.GetInt32(0));
                    groupIds.Add(reader.GetInt32(1));
                }
            }

            // Distinct stops a master group shared by several link groups from being requested
            // more than once; the result is keyed by numeric id for the lookup below.
            groups = new ParameterGroupsGateway(Database, DefaultSession)
                .GetParameterGroups(groupIds.Distinct(), false, true, true, false)
                .ToDictionary(g => g.Key.Id);

            foreach (var slaveGroup in groups.Values)
            {
                // A group whose table is missing is logged and skipped, because the delete below
                // would run against that table.
                if (!TableExistCache.Instance.CheckTableExists(Database, slaveGroup.TableName))
                {
                    ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(slaveGroup,
                        nameof(ClearErrorLinksToItself)));
                    continue;
                }

                // The dictionary also holds master groups, which are only needed as lookup
                // targets, so any group that is not a link group is passed over.
                if (slaveGroup.GroupType != ParameterGroupType.Link)
                {
                    continue;
                }

                if (!TableExistCache.Instance.CheckTableExists(Database, slaveGroup.TableName))
                {
                    continue;
                }

                ParameterGroup masterGroup;
                // The master group must have come back from the gateway; if it did not, the link
                // group is skipped.
                if (!groups.TryGetValue(slaveGroup.MasterGroupId, out masterGroup))
                {
                    continue;
                }

                if (!TableExistCache.Instance.CheckTableExists(Database, masterGroup.TableName))
                {
                    continue;
                }

                // Builds a subquery of the distinct object ids that exist in the master group's
                // table.
                SelectQueryBuilder selectByGroupQuery = SelectQueryBuilder.Create(masterGroup, Database);
                selectByGroupQuery.Distinct = true;
                selectByGroupQuery.AddField(SystemFields.Id);

                DeleteQueryBuilder deleteByGroupQuery = DeleteQueryBuilder.Create(slaveGroup, Database);
                // With Or, a row is deleted if either end is missing. For example, if the master
                // table holds ids 5 and 7, a row 5 to 9 is removed because 9 is absent, while a
                // row 5 to 7 is kept.
                deleteByGroupQuery.Where.LogicalOperator = LogicalOperatorType.Or;

                deleteByGroupQuery.Where.AddOneOfTerm(LinkSystemFields.MasterID, selectByGroupQuery).Not = true;
                deleteByGroupQuery.Where.AddOneOfTerm(LinkSystemFields.SlaveID, selectByGroupQuery).Not = true;

                deleteByGroupQuery.ExecuteNonQuery();

            }
        }

        /// <summary>
        /// Определяет, следует ли отображать действие.
        /// </summary>
        public override bool Visible => false;

        /// <summary>
        /// Комментарий действия
        /// </summary>
        public override string ActionComment => Texts.ClearErrorLinksToItself;
    }
}
