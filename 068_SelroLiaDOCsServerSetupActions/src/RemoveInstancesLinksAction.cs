/*
 * Removes the LinkToInstanceID column from ObjectsInstances and deletes the parameter groups its
 * values pointed to. Run exits at once when the column is absent. Otherwise it reads all of the
 * column's values, drops the column through two separate queries, and only then loads and deletes
 * the referenced groups. The ids therefore have to be captured before the drop.
 */
using System;
using System.Collections.Generic;


using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.Data;

using SelroLia.DOCs.Database.Caches;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Drops the LinkToInstanceID column from the objects instances table and then deletes the parameter
    /// groups that the column referred to.
    /// </summary>
    public class RemoveInstancesLinksAction : SetupAction
    {
        private const string _linkToInstanceIDField = "LinkToInstanceID";

        public RemoveInstancesLinksAction()
        {
            // The fixed GUID is set in the constructor, so every instance of this action carries
            // the same identifier.
            ActionGuid = new Guid("34227E34-A0D1-4CF7-904A-F3EC64BE0614");
        }

        protected override void Run(DatabaseSession session)
        {
            var database = session.Database;
            if (!TableColumnsExistCache.Instance.CheckColumnExists(database, SystemTables.ObjectsInstances, _linkToInstanceIDField, true))
                return;

            // The values are read into memory before the column is dropped, because afterwards
            // they can no longer be selected.
            List<int> groupIds = SelectQueryBuilder.Create(SystemTables.ObjectsInstances, database)
                .AddField(SystemTables.ObjectsInstances, _linkToInstanceIDField)
                .Get<List<int>>();

            var query = new DropColumnObjectsQuery(SystemTables.ObjectsInstances.EnumToString(), _linkToInstanceIDField, Database);
            query.ExecuteNonQuery();

            string table = Table(SystemTables.ObjectsInstances);
            string field = Field(_linkToInstanceIDField);
            var queryBuilder = new SelroLia.DOCs.Database.Structure.DropFieldQueryBuilder(table, field, Database);
            queryBuilder.ExecuteNonQuery();

            // When no values were read, no group is loaded or deleted; otherwise each found group
            // is deleted one at a time, passing true as the second argument.
            if (!groupIds.IsNullOrEmpty())
            {
                var groupGateway = new ParameterGroupsGateway(database, DefaultSession);
                var parameterGroups = groupGateway.GetParameterGroups(groupIds, false, true, true, false);
                foreach (ParameterGroup parameterGroup in parameterGroups)
                {
                    groupGateway.DeleteParameterGroup(parameterGroup, true);
                }
            }
        }

        public override bool Visible => false;

        public override string ActionComment => global::SelroLia.DOCs.ServerResources.Strings.Texts.RemoveInstancesLinksAction;
    }
}
